/*
 * Reads water settings from an XML file with a two-section layout and writes them back in the same
 * layout. LoadFromFile walks the document and, on reaching a general or appearance element, hands
 * the shared reader to ReadGeneral or ReadAppearance. Each of those consumes the reader up to its
 * section's end tag and then returns, so the outer loop resumes after that section. SaveToFile
 * writes the fields back with the same element names, so a saved file loads again. Values are
 * exposed only through read-only properties.
 */
using System;
using System.Xml;

using DaltaVia.Helpers;

namespace DaltaVia.Water
{
	/// <summary>
	/// Water settings that are loaded from and saved to an XML file.
	/// </summary>
	public class WaterParameters : IXmlParameter
	{
		#region Constants

		/// <summary>
		/// Root and section element names; a value element is only recognised inside the section
		/// whose reader handles it, so a waterHeight inside general is ignored.
		/// </summary>
		private const string cWater				= "water";
		private const string cGeneral			= "general";
		private const string cAppearance		= "appearance";
		
		private const string cWidth				= "width";
		private const string cDepth				= "depth";
		private const string cWidthScale		= "widthScale";		
		private const string cWavesScale		= "wavesScale";
		private const string cWaveTexture		= "waveTexture";
		private const string cWaveMap			= "waveMap";

		private const string cWaterHeight		= "waterHeight";
		private const string cDiffuseR			= "diffuseR";
		private const string cDiffuseG			= "diffuseG";
		private const string cDiffuseB			= "diffuseB";
		private const string cWindSpeed			= "windSpeed";
		private const string cWindDirectionX	= "windDirectionX";
		private const string cWindDirectionY	= "windDirectionY";
		private const string cDistortionBigWaves= "distortionBigWaves";
		private const string cDistortionSmallWaves = "distortionSmallWaves";
		private const string cSpecularExponent  = "specularExponent";
		#endregion

		#region Members

		private Int32 mWidth;
		private Int32 mDepth;
		private Int32 mWidthScale;
		private string mWaveTexture;
		private string mWaveMap;
		private float mWavesScale;
		/// <summary>
		/// Diffuse channels are held in the range 0 to 1, while the file stores them on a 0 to 255
		/// scale.
		/// </summary>
		private float mDiffuseR;
		private float mDiffuseG;
		private float mDiffuseB;
		
		private float mWaterHeight;
		private float mWindSpeed;
		private float mWindDirectionX;
		private float mWindDirectionY;
		private float mDistortionBigWaves;
		private float mDistortionSmallWaves;
		private Int32 mSpecularExponent;

		#endregion

		#region Properties

		/// <summary>
		/// Every property is get-only, so values change only when LoadFromFile runs.
		/// </summary>
		public Int32 Width
		{
			get {return mWidth;}
		}

		public Int32 Depth
		{
			get {return mDepth;}
		}

		public Int32 WidthScale
		{
			get {return mWidthScale;}
		}

		public string WaveTexture
		{
			get {return mWaveTexture;}
		}

		public string WaveMap
		{
			get {return mWaveMap;}
		}

		public float WavesScale
		{
			get {return mWavesScale;} 
		}

		public float DiffuseR
		{
			get {return mDiffuseR;}
		}

		public float DiffuseG
		{
			get {return mDiffuseG;}
		}

		public float DiffuseB
		{
			get {return mDiffuseB;}
		}

		public float WaterHeight
		{
			get {return mWaterHeight;}
		}

		public float WindSpeed
		{
			get {return mWindSpeed;}
		}

		public float WindDirectionX
		{
			get {return mWindDirectionX;}
		}

		public float WindDirectionY
		{
			get {return mWindDirectionY;}
		}

		public float DistortionBigWaves
		{
			get {return mDistortionBigWaves;}
		}

		public float DistortionSmallWaves
		{
			get {return mDistortionSmallWaves;}
		}

		public Int32 SpecularExponent
		{
			get {return mSpecularExponent;}
		}

		#endregion

		#region Constructors, Destructor

		// Constructor to load water from file
		public WaterParameters(string fileName)
		{
			// Any FormatException or OverflowException from a malformed or out-of-range value
			// leaves the constructor, and fields read before that point keep their values.
			LoadFromFile(fileName);
		}

		#endregion Constructors, Destructors

		#region Private methods

		private void ReadGeneral(XmlTextReader reader)
		{
			// Nesting depth below the section element; the section's own end tag takes it to -1,
			// which ends the method with the reader just past that tag.
			int level = 0;
			string elementName = "";
					
			while (reader.Read())
			{
				// Whitespace nodes from indented files are not matched by any case, so they are
				// skipped without changing the depth.
				XmlNodeType nodeType = reader.NodeType;
				switch (nodeType)
				{
					case XmlNodeType.Element:
						elementName = reader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!reader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text: //text
						
						// The value is applied to the name of the most recent start element, so
						// text for an unknown element name is silently ignored.
						switch (String.Intern(elementName))
						{
							case cWidth:
								mWidth = System.Xml.XmlConvert.ToInt32(reader.Value);
								break;
							case cDepth:
								mDepth = System.Xml.XmlConvert.ToInt32(reader.Value);
								break;
							case cWidthScale:
								mWidthScale = System.Xml.XmlConvert.ToInt32(reader.Value);
								break;
							case cWavesScale:
								mWavesScale = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cWaveTexture:
								mWaveTexture = reader.Value;
								break;
							case cWaveMap:
								mWaveMap = reader.Value;
								break;
							case cDiffuseR:
								// Example: a stored 128 becomes 128 / 255 = about 0.502.
								mDiffuseR = System.Xml.XmlConvert.ToSingle(reader.Value) / 255.0f;
								break;
							case cDiffuseG:
								mDiffuseG = System.Xml.XmlConvert.ToSingle(reader.Value) / 255.0f;
								break;
							case cDiffuseB:
								mDiffuseB = System.Xml.XmlConvert.ToSingle(reader.Value) / 255.0f;
								break;
						}
						break;

					case XmlNodeType.EndElement: //end element
						level--;
						break;
				}

				// This check runs after every node, so the loop never reads past the section's
				// closing tag into the next sibling.
				if (level < 0)
					return;
			}
		}

		/// <summary>
		/// Works like ReadGeneral, with the depth counting and early return, but for the appearance
		/// section's keys.
		/// </summary>
		private void ReadAppearance(XmlTextReader reader)
		{
			int level = 0;
			string elementName = "";
					
			while (reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				switch (nodeType)
				{
					case XmlNodeType.Element:
						elementName = reader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!reader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text: //text
						
						switch (String.Intern(elementName))
						{
							case cWaterHeight:
								mWaterHeight = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cWindSpeed:
								mWindSpeed = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cWindDirectionX:
								mWindDirectionX = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cWindDirectionY:
								mWindDirectionY = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cDistortionBigWaves:
								mDistortionBigWaves = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cDistortionSmallWaves:
								mDistortionSmallWaves = System.Xml.XmlConvert.ToSingle(reader.Value);
								break;
							case cSpecularExponent:
								// XmlConvert.ToInt32 rejects fractional text such as 8.5, so the
								// specular exponent must be a whole number in the file.
								mSpecularExponent = System.Xml.XmlConvert.ToInt32(reader.Value);
								break;
						}
						break;

					case XmlNodeType.EndElement: //end element
						level--;
						break;
				}

				if (level < 0)
					return;
			}
		}

		#endregion

		#region Public methods

		public void LoadFromFile(string fileName)
		{
			XmlTextReader reader = new XmlTextReader(fileName);
			// With no resolver, external DTDs or entities referenced by the file are not fetched.
			reader.XmlResolver = null;

			try
			{
				// Only start elements are inspected here; the root water element and anything else
				// unknown fall through, and their children are still visited by this loop.
				while (reader.Read())
				{
					XmlNodeType nodeType = reader.NodeType;
					switch (nodeType)
					{
						case XmlNodeType.Element:
							switch (String.Intern(reader.Name))
							{
								case cGeneral:
									ReadGeneral(reader);
									break;
								case cAppearance:
									ReadAppearance(reader);
									break;
							}
							break;
					}
				}
			}
			finally
			{
				// Runs even when a conversion throws, so the file handle is released on a failed
				// load.
				reader.Close();
				reader = null;
			}
		}

		public void SaveToFile(string fileName)
		{
			// XmlConvert.ToString formats numbers culture-independently, matching the invariant
			// parsing used when loading.
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
		
			writer.Formatting = Formatting.Indented;
				
			writer.WriteStartDocument();

			writer.WriteStartElement(cWater);
				

			writer.WriteStartElement(cGeneral);
			writer.WriteElementString(cWidth, XmlConvert.ToString(mWidth));
			writer.WriteElementString(cDepth, XmlConvert.ToString(mDepth));
			writer.WriteElementString(cWidthScale, XmlConvert.ToString(mWidthScale));
			writer.WriteElementString(cWavesScale, XmlConvert.ToString(mWavesScale));
			// A null string is written as an empty element, which the readers handle through the
			// IsEmptyElement check.
			writer.WriteElementString(cWaveTexture, mWaveTexture);
			writer.WriteElementString(cWaveMap, mWaveMap);
			// Converts back to the file's 0 to 255 scale; 0.502 is written as about 128, though
			// float rounding can leave a fraction.
			writer.WriteElementString(cDiffuseR, XmlConvert.ToString(mDiffuseR * 255.0f));
			writer.WriteElementString(cDiffuseG, XmlConvert.ToString(mDiffuseG * 255.0f));
			writer.WriteElementString(cDiffuseB, XmlConvert.ToString(mDiffuseB * 255.0f));
			writer.WriteEndElement();

			writer.WriteStartElement(cAppearance);
			writer.WriteElementString(cWaterHeight, XmlConvert.ToString(mWaterHeight));
			writer.WriteElementString(cWindSpeed, XmlConvert.ToString(mWindSpeed));
			writer.WriteElementString(cWindDirectionX, XmlConvert.ToString(mWindDirectionX));
			writer.WriteElementString(cWindDirectionY, XmlConvert.ToString(mWindDirectionY));
			writer.WriteElementString(cDistortionBigWaves, XmlConvert.ToString(mDistortionBigWaves));
			writer.WriteElementString(cDistortionSmallWaves, XmlConvert.ToString(mDistortionSmallWaves));
			writer.WriteElementString(cSpecularExponent, XmlConvert.ToString(mSpecularExponent));
			writer.WriteEndElement();

			// Closes the root element after both sections, giving water containing general
			// followed by appearance.
			writer.WriteEndElement();

			writer.WriteEndDocument();

			// Flush before Close pushes buffered output to the file.
			writer.Flush();
			writer.Close();
			writer = null;
		}
		#endregion

		#region Debug
		
		/// <summary>
		/// Debug entry point that loads a level's water file and rewrites it in place, normalising
		/// its layout; the relative path resolves against the working directory.
		/// </summary>
		private static void Main()
		{
			WaterParameters waterParams = new WaterParameters("Data/Levels/Demolevel/Water/Water.xml");
			waterParams.SaveToFile("Data/Levels/Demolevel/Water/Water.xml");
		}
		#endregion
	}
}
