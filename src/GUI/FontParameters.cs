/*
 * Holds the settings for creating a Direct3D font and moves them to and from a small XML file.
 * LoadFromFile walks the document node by node, remembers the name of the latest start tag, and
 * converts the next text node into the matching field, so the order of the children does not
 * matter and the root element's name is never checked. SaveToFile writes the same children under a
 * root font element, with enum fields as their integer values, so a saved file can be read back.
 * The only constructor loads from a file at once.
 */
using System.Xml;

using Microsoft.DirectX.Direct3D;

using DaltaVia;
using DaltaVia.Helpers;

namespace DaltaVia.GUI
{
	/// <summary>
	/// Parameters corresponding to all Font-creation possibilities
	/// </summary>
	public class FontParameters : IXmlParameter
	{
		/// <summary>
		/// LoadFromFile and SaveToFile share these element names, so renaming one changes the file
		/// format both ways, and older files will no longer set that field.
		/// </summary>
		private const string cFont				= "font";
		private const string cFontHeight		= "height";
		private const string cFontWidth			= "width";
		private const string cFontWeight		= "weight";
		private const string cFontMIP			= "MIP";
		private const string cFontIsItalic		= "isItalic";
		private const string cFontCharacterSet	= "characterSet";
		private const string cFontPrecision		= "precision";
		private const string cFontQuality		= "quality";
		private const string cFontPitchAndFamily= "pitchAndFamily";
		private const string cFontName			= "name";
		private const string cFontPath			= "path";

		/// <summary>
		/// A field whose element is missing from the file keeps its default of zero, false, the
		/// zero enum value or null; only mPath is replaced by an empty string afterwards.
		/// </summary>
		private int mHeight;
		private int mWidth;
		private FontWeight mWeight;
		private int mMIP;
		private bool mIsItalic;
		private CharacterSet mCharacterSet;
		private Precision mPrecision;
		private FontQuality mQuality;
		private PitchAndFamily mPitchAndFamily;
		private string mName;
		private string mPath;

		#region Public Properties
		public int fontHeight
		{
			get { return this.mHeight; }
		}

		public int fontWidth
		{
			get { return this.mWidth; }
		}

		public FontWeight fontWeight
		{
			get { return this.mWeight; }
		}

		public int fontMIP
		{
			get { return this.mMIP; }
		}

		public bool fontIsItalic
		{
			get { return this.mIsItalic; }
		}

		public CharacterSet fontCharacterSet
		{
			get { return this.mCharacterSet; }
		}

		public Precision fontPrecision
		{
			get { return this.mPrecision; }
		}

		public FontQuality fontQuality
		{
			get { return this.mQuality; }
		}

		public PitchAndFamily fontPitchAndFamily
		{
			get { return this.mPitchAndFamily; }
		}

		public string fontName
		{
			get { return this.mName; }
		}

		public string fontPath
		{
			get { return this.mPath; }
		}
		#endregion

		#region IXmlParameter Members
		public FontParameters(string fileName)
		{
			LoadFromFile(fileName);
		}

		public void LoadFromFile(string fileName)
		{
			XmlTextReader textReader = new XmlTextReader(fileName);
			// With no resolver the reader does not fetch external DTDs or entities named in the
			// file.
			textReader.XmlResolver = null;
			string lastElementProcessed = "";
			try
			{
				while(textReader.Read())
				{
					XmlNodeType nType = textReader.NodeType;
					if ( nType == XmlNodeType.Element )
						lastElementProcessed = textReader.Name;
					else if ( nType == XmlNodeType.Text )
					{
						// Only Text nodes reach here, so indentation between tags, which arrives
						// as Whitespace nodes, is skipped; an empty element yields no text and
						// leaves its field untouched. For example, <height>16</height> sets
						// mHeight to 16.
						switch (lastElementProcessed)
							{
							case cFontHeight:
								this.mHeight = XmlConvert.ToInt32(textReader.Value);
								break;
							case cFontWidth:
								this.mWidth = XmlConvert.ToInt32(textReader.Value);
								break;
							case cFontWeight:
								// The enum casts accept any integer without checking that it names
								// a defined member; non-numeric text makes XmlConvert throw
								// FormatException, and the finally block still closes the file.
								this.mWeight = (FontWeight)(XmlConvert.ToInt32(textReader.Value));
								break;
							case cFontMIP:
								this.mMIP = XmlConvert.ToInt32(textReader.Value);
								break;
							case cFontIsItalic:
								// XmlConvert.ToBoolean accepts "true", "false", "1" and "0";
								// SaveToFile writes "true" or "false".
								this.mIsItalic = XmlConvert.ToBoolean(textReader.Value);
								break;
							case cFontCharacterSet:
								this.mCharacterSet = (CharacterSet)(XmlConvert.ToInt32(textReader.Value));
								break;
							case cFontPrecision:
								this.mPrecision = (Precision)(XmlConvert.ToInt32(textReader.Value));
								break;
							case cFontQuality:
								this.mQuality = (FontQuality)(XmlConvert.ToInt32(textReader.Value));
								break;
							case cFontPitchAndFamily:
								this.mPitchAndFamily = (PitchAndFamily)(XmlConvert.ToInt32(textReader.Value));
								break;
							case cFontName:
								this.mName = textReader.Value;
								break;
							case cFontPath:
								this.mPath = textReader.Value;
								break;
							}
					}
				}
			}
			finally
			{
				textReader.Close();
				textReader = null;
			}

			// This runs only after a read that threw nothing; a null mName is left as it is.
			if (this.mPath == null)
				this.mPath = "";
		}

		public void SaveToFile(string fileName)
		{
			XmlTextWriter textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			textWriter.Formatting = Formatting.Indented;
			
			textWriter.WriteStartDocument();
			textWriter.WriteStartElement(FontParameters.cFont);

			textWriter.WriteElementString(cFontHeight, XmlConvert.ToString(this.mHeight));
			textWriter.WriteElementString(cFontWidth, XmlConvert.ToString(this.mWidth));
			textWriter.WriteElementString(cFontWeight, XmlConvert.ToString((int)this.mWeight));
			textWriter.WriteElementString(cFontMIP, XmlConvert.ToString(this.mMIP));
			textWriter.WriteElementString(cFontIsItalic, XmlConvert.ToString(this.mIsItalic));
			textWriter.WriteElementString(cFontCharacterSet, XmlConvert.ToString((int)this.mCharacterSet));
			textWriter.WriteElementString(cFontPrecision, XmlConvert.ToString((int)this.mPrecision));
			textWriter.WriteElementString(cFontQuality, XmlConvert.ToString((int)this.mQuality));
			textWriter.WriteElementString(cFontPitchAndFamily, XmlConvert.ToString((int)this.mPitchAndFamily));
			// A null name or path is written as an empty element, which LoadFromFile reads back as
			// null for the name and as an empty string for the path.
			textWriter.WriteElementString(cFontName, this.mName);
			textWriter.WriteElementString(cFontPath, this.mPath);

			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();

			textWriter.Flush();
			textWriter.Close();
			textWriter = null;
		}
		#endregion IXmlParameter Members


		// Main() simply generates an example font file to fix a previously broken XML file
		private static void Main()
		{
			// Loads the title font file and writes it back to the same path, so the file ends up
			// in SaveToFile's fixed element order and indentation.
			FontParameters fp = new FontParameters("Data/GUI/MainMenu/TitleFont.xml");
			fp.SaveToFile("Data/GUI/MainMenu/TitleFont.xml");
		}
	} // end of class
} // end of namespace
