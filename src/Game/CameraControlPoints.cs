using System.Collections;
using System.Xml;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DaltaVia.Helpers;

namespace DaltaVia.Game
{
	/// <summary>
	/// List of camera control points that can be loaded from and saved to xml.
	/// </summary>
	public partial class CameraControlPoints : IXmlParameter
	{
		//xml element and attribute names
		private const string cCameraControl = "cameraControl";
		/// <summary>
		/// These names must match between SaveToFile and the reading code.
		/// </summary>
		private const string cControlPoint = "controlPoint";
		private const string cPositionX = "posX";
		private const string cPositionY = "posY";
		private const string cPositionZ = "posZ";
		private const string cLookAtX = "lookAtX";
		private const string cLookAtY = "lookAtY";
		private const string cLookAtZ = "lookAtZ";
		private const string cSpeed = "speed";

		/// <summary>
		/// Holds ControlPoint items in path order, and readers cast each entry.
		/// </summary>
		private ArrayList mControlPoints = null;

		/// <summary>
		/// Property for access to the list of elements.
		/// </summary>
		public ArrayList List
		{
			// This is the live list, so changes made through it reach every user of this object.
			get { return mControlPoints; }
		}

		/// <summary>
		/// Constructor of a Control_Points object, without a source file.
		/// </summary>
		public CameraControlPoints()
		{
			mControlPoints = new ArrayList();
		}

		/// <summary>
		/// Constructor of a Control_Points object.
		/// </summary>
		/// <param name="fileName">
		/// Name of an xml file of type camera_control containing control points.
		/// </param>
		public CameraControlPoints(string fileName)
		{
			mControlPoints = new ArrayList();
			// Points from the file are appended to the new empty list.
			LoadFromFile(fileName);
		}

		/// <summary>
		/// Adds a control point to the end of the list.
		/// </summary>
		/// <param name="position">Position of the control point</param>
		/// <param name="lookAt">Look at point of the control point</param>
		public void AddControlPoint(Vector3 position, Vector3 lookAt)
		{
			ControlPoint newPoint = new ControlPoint();
			newPoint.position = position;
			newPoint.lookAt = lookAt;
			// Speed 1 is the default. A speed of -1 makes CameraControl cut straight to the next
			// point.
			newPoint.speed = 1.0f;

			mControlPoints.Add(newPoint);
		}

		/// <summary>
		/// Loads the camera control points from an xml file.
		/// </summary>
		/// <param name="fileName">Name of an xml file</param>
		public void LoadFromFile(string fileName)
		{
			XmlTextReader reader = new XmlTextReader(fileName);
			// With no resolver, external DTDs and entities are not fetched.
			reader.XmlResolver = null;
			// Only controlPoint start tags are acted on. The root name is not checked, and points
			// are added after any already in the list. ReadControlPoint is given the reader
			// positioned on that start tag.
			try
			{
				while(reader.Read())
				{
					switch(reader.NodeType)
					{
						case XmlNodeType.Element: //start tag
							switch(reader.Name)
							{
								case cControlPoint:
									ReadControlPoint(reader);
									break;
							}
							break;
					}
				}
			}
			finally
			{
				reader.Close();
				reader = null;
			}
		}
		
		/// <summary>
		/// Reads one control point; the reader stands on its start tag and is left on its end tag.
		/// </summary>
		private void ReadControlPoint(XmlTextReader reader)
		{
			int level = 0;
			string elementName = "";
			ControlPoint newPoint = new ControlPoint();
			newPoint.speed = 1.0f;

			while(reader.Read())
			{
				switch(reader.NodeType)
				{
					case XmlNodeType.Element:
						elementName = reader.Name;
						// An empty element has no end tag.
						if (!reader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text:
						switch(elementName)
						{
							case cPositionX:
								newPoint.position.X = XmlConvert.ToSingle(reader.Value);
								break;
							case cPositionY:
								newPoint.position.Y = XmlConvert.ToSingle(reader.Value);
								break;
							case cPositionZ:
								newPoint.position.Z = XmlConvert.ToSingle(reader.Value);
								break;
							case cLookAtX:
								newPoint.lookAt.X = XmlConvert.ToSingle(reader.Value);
								break;
							case cLookAtY:
								newPoint.lookAt.Y = XmlConvert.ToSingle(reader.Value);
								break;
							case cLookAtZ:
								newPoint.lookAt.Z = XmlConvert.ToSingle(reader.Value);
								break;
							case cSpeed:
								newPoint.speed = XmlConvert.ToSingle(reader.Value);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						level--;
						break;
				}

				if(level < 0)
					break;
			}

			mControlPoints.Add(newPoint);
		}

		/// <summary>
		/// Saves the camera control points to an xml file.
		/// </summary>
		/// <param name="fileName">Name of an xml file</param>
		public void SaveToFile(string fileName)
		{
			// An existing file of this name is overwritten.
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);

			writer.Formatting = Formatting.Indented;

			writer.WriteStartDocument();
			writer.WriteStartElement(cCameraControl);

			for(int i = 0; i < mControlPoints.Count; i++)
			{
				ControlPoint currentPoint = (ControlPoint)mControlPoints[i];

				writer.WriteStartElement(cControlPoint);

				// XmlConvert writes culture-independent numbers, so a saved file reads back the
				// same under any locale.
				writer.WriteElementString(cPositionX, XmlConvert.ToString(currentPoint.position.X));
				writer.WriteElementString(cPositionY, XmlConvert.ToString(currentPoint.position.Y));
				writer.WriteElementString(cPositionZ, XmlConvert.ToString(currentPoint.position.Z));
				
				writer.WriteElementString(cLookAtX, XmlConvert.ToString(currentPoint.lookAt.X));
				writer.WriteElementString(cLookAtY, XmlConvert.ToString(currentPoint.lookAt.Y));
				writer.WriteElementString(cLookAtZ, XmlConvert.ToString(currentPoint.lookAt.Z));

				writer.WriteElementString(cSpeed, XmlConvert.ToString(currentPoint.speed));

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();

			writer.Flush();
			writer.Close();
			writer = null;
		}
	}

	/// <summary>
	/// One point of the camera path: where the camera is, where it looks, and how fast it moves on
	/// (-1 cuts straight to the next point).
	/// </summary>
	public struct ControlPoint
	{
		public Vector3 position;
		public Vector3 lookAt;
		public float speed;
	}
}
