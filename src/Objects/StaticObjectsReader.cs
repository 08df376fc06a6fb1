/*
 * Reads static objects from XML, places each one on the terrain through the renderer, and writes
 * the renderer's objects back out. The constructor loads at once. LoadFromFile finds each object
 * element and passes the positioned reader to ReadObject. ReadObject consumes that element's
 * children up to its end tag, then places the object and applies the Y rotation and uniform scale.
 * SaveToFile turns world X and Z back into height map cell coordinates.
 */
namespace DaltaVia.Objects{
	using System.Xml;
	using Microsoft.DirectX;
	using DaltaVia.Helpers;

	/// <summary>
	/// Enables the serialization of static objects from / to xml files.
	/// </summary>
	public class StaticObjectsReader : IXmlParameter{
		/// <summary>
		/// Case labels are interned literals, and string.IsInterned returns null for names not in
		/// the intern pool, so unknown element names match no case.
		/// </summary>
		const string cStaticObjects = "staticObjects";
		const string cObject = "object";
		const string cPositionX = "posX";
		const string cPositionY = "posY";
		const string cRotation = "rotation";
		const string cScaling = "scaling";
		const string cFile = "file";

		StaticObjectsRenderer mRenderer;

		public StaticObjectsReader(string fileName, StaticObjectsRenderer renderer){
			mRenderer = renderer;
			LoadFromFile(fileName);
		}

		void ReadObject(XmlTextReader reader){
			// The reader arrives on the object start tag, so its own end tag is the first
			// EndElement seen at level 0, driving nLevel to -1 and ending the loop.
			int nLevel = 0;
			string sNodeName = "";

			// Read in object data from file
			string sFile = null;
			// Absent elements leave position 0, rotation 0 and scale 1; an absent file element
			// leaves sFile null.
			float fPosX = 0;
			float fPosY = 0;
			float fRotation = 0;
			float fScaling = 1;

			while (reader.Read()){
				System.Xml.XmlNodeType nType = reader.NodeType;

				switch (nType){
					case XmlNodeType.Element:
						// Text nodes are credited to the most recently opened element.
						sNodeName = reader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!reader.IsEmptyElement)
							nLevel++;
						break;
					case XmlNodeType.Text:

						switch (string.IsInterned(sNodeName)){
							case cFile:
								sFile = reader.Value;
								break;
							case cPositionX:
								// XmlConvert uses invariant formatting and throws on malformed
								// text, which leaves LoadFromFile through its finally block.
								fPosX = XmlConvert.ToSingle(reader.Value);
								break;
							case cPositionY:
								fPosY = XmlConvert.ToSingle(reader.Value);
								break;
							case cRotation:
								fRotation = XmlConvert.ToSingle(reader.Value);
								break;
							case cScaling:
								fScaling = XmlConvert.ToSingle(reader.Value);
								break;
						}

						break;
					case XmlNodeType.EndElement:
						nLevel--;
						break;
				}

				if (nLevel < 0){
					break;
				}
			}

			// Put the object into the world
			StaticObject obj = mRenderer.PlaceObjectOnTerrain(sFile, fPosX, fPosY);
			// The file stores rotation about Y only and one scale factor, matching what SaveToFile
			// writes.
			obj.Attributes.SetRotationY(fRotation);
			obj.Attributes.SetUniformScale(fScaling);
		}

		public void LoadFromFile(string fileName){
			XmlTextReader reader = new XmlTextReader(fileName);
			// With no resolver, external DTDs or entities referenced by the file are not fetched.
			reader.XmlResolver = null;

			try
			{
				// Everything except object elements is skipped, including the staticObjects root;
				// ReadObject consumes through the object's end tag, so scanning resumes after it.
				while (reader.Read()){
					System.Xml.XmlNodeType nType = reader.NodeType;
					if (nType == XmlNodeType.Element){
						switch (string.IsInterned(reader.Name)){
							case cObject:
								ReadObject(reader);
								break;
						}
					}
				}
			}
			finally
			{
				// Runs on success and on exceptions, so the file handle is released either way.
				reader.Close();
				reader = null;
			}
		}

		public void SaveToFile(string fileName){
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.WriteStartDocument();
			writer.WriteStartElement(cStaticObjects);

			for (int i = 0; i < mRenderer.mStaticObjects.Count; i++){
				StaticObject obj = (StaticObject) mRenderer.mStaticObjects[i];

				writer.WriteStartElement(cObject);
				writer.WriteElementString(cFile, obj.ModelData.ModelParameters.ModelFile);
				// The file's posY holds the world Z, because the terrain lies in the X/Z plane.
				// With X = 10, WidthScale = 2 and size = 256, this writes 5 + 128 = 133, the cell read.
				writer.WriteElementString(cPositionX, XmlConvert.ToString((obj.Attributes.Translation.X / mRenderer.TerrainParameters.WidthScale) + mRenderer.HeightMap.size / 2.0f));
				writer.WriteElementString(cPositionY, XmlConvert.ToString((obj.Attributes.Translation.Z / mRenderer.TerrainParameters.WidthScale) + mRenderer.HeightMap.size / 2.0f));
				// Only Rotation.Y and Scaling.X are saved; rotation about X and Z and any
				// non-uniform scale are not written.
				writer.WriteElementString(cRotation, XmlConvert.ToString(obj.Attributes.Rotation.Y));
				writer.WriteElementString(cScaling, XmlConvert.ToString(obj.Attributes.Scaling.X));
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			// Flush pushes buffered output to the file before it is closed.
			writer.Flush();
			writer.Close();
			writer = null;
		}
	}
}
