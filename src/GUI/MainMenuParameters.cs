/*
 * Loads the main menu's text, shortcut names, positions and fonts from one XML file, and can write
 * them back. LoadFromFile scans for the title, subtitle and menu section elements and hands the
 * reader to ReadTitle, ReadSubtitle or ReadMenu. Each of these consumes its section up to the
 * closing tag, so the outer loop resumes after that section. Each section's fontName text is a
 * path to a separate font file, which is loaded into a FontParameters at the moment it is read.
 * SaveToFile writes the three sections in a fixed order under a mainMenu root.
 */
using System.IO;
using System.Xml;

using DaltaVia;
using DaltaVia.Helpers;

namespace DaltaVia.GUI
{
	/// <summary>
	/// Parameters used to create all items in the Main Menu
	/// </summary>
	public partial class MainMenuParameters : IXmlParameter
	{
	
		// XML strings
		private const string cMainMenu				= "mainMenu";

		/// <summary>
		/// Several names repeat across sections ("string", "fontName", "posX", "posY"). They do not
		/// clash, because each section has its own read method with its own switch, so the same tag
		/// fills a different field depending on the section it sits in.
		/// </summary>
		private const string cTitle					= "title";
		private const string cTitleString			= "string";
		private const string cTitleFontName		    = "fontName";
		private const string cTitlePosX			    = "posX";
		private const string cTitlePosY			    = "posY";

        private const string cSubtitle              = "subtitle";
        private const string cSubtitleString        = "string";
        private const string cSubtitleFontName      = "fontName";
        private const string cSubtitlePosX          = "posX";
        private const string cSubtitlePosY          = "posY";

		private const string cMenu					= "menu";
		private const string cMenuCampaignString    = "campaignString";
		private const string cMenuSkirmishString    = "skirmishString";
		private const string cMenuOptionsString	    = "optionsString";
		private const string cMenuDemoString		= "demoString";
		private const string cMenuExitString		= "exitString";
		private const string cMenuCampaignShortcut	= "campaignShortcut";
		private const string cMenuSkirmishShortcut	= "skirmishShortcut";
		private const string cMenuOptionsShortcut	= "optionsShortcut";
		private const string cMenuDemoShortcut		= "demoShortcut";
		private const string cMenuExitShortcut		= "exitShortcut";
		private const string cMenuFontName			= "fontName";
		private const string cMenuPosX				= "posX";
		private const string cMenuPosY				= "posY";
		
		/// <summary>
		/// String fields stay null when their element is missing or empty.
		/// </summary>
		private string mTitleString = null;
        private Point2DInt mTitlePos;        

        private string mSubtitleString = null;
        private Point2DInt mSubtitlePos;

		private string mCampaignString = null;
        private string mSkirmishString = null;
		private string mOptionsString = null;
		private string mDemoString = null;
		private string mExitString = null;
		/// <summary>
		/// The shortcuts are kept as text, and MainMenu looks each one up as a field name of
		/// System.Windows.Forms.Keys, so the text must be a Keys member name such as "Space".
		/// </summary>
		private string mCampaignShortcut = null;
        private string mSkirmishShortcut = null;
		private string mOptionsShortcut	= null;
		private string mDemoShortcut = null;
		private string mExitShortcut = null;
		private Point2DInt mMenuPos;

		#region Public Members
		public string titleString
		{
			get { return this.mTitleString; }
		}

		public Point2DInt titlePos
		{
			get { return this.mTitlePos; }
		}

		public FontParameters titleFont
		{
			get { return this.mTitleFont; }
		}

        public string subtitleString
        {
            get { return this.mSubtitleString; }
        }

        public Point2DInt subtitlePos
        {
            get { return this.mSubtitlePos; }
        }

        public FontParameters subtitleFont
        {
            get { return this.mSubtitleFont; }
        }

		public string campaignString
		{
			get { return this.mCampaignString; }
		}

        public string skirmishString
        {
            get { return this.mSkirmishString; }
        }

		public string optionsString
		{
			get { return this.mOptionsString; }
		}

		public string demoString
		{
			get { return this.mDemoString; }
		}

		public string exitString
		{
			get { return this.mExitString; }
		}

		public string campaignShortcut
		{
			get { return this.mCampaignShortcut; }
		}

        public string skirmishShortcut
        {
            get { return this.mSkirmishShortcut; }
        }

		public string optionsShortcut
		{
			get { return this.mOptionsShortcut; }
		}

		public string demoShortcut
		{
			get { return this.mDemoShortcut; }
		}

		public string exitShortcut
		{
			get { return this.mExitShortcut; }
		}

		public Point2DInt menuPos
		{
			get { return this.mMenuPos; }
		}

		public FontParameters menuFont
		{
			get { return this.mMenuFont; }
		}
		#endregion


		#region IXmlParameter Members

		/// <summary>
		/// Each font is loaded from the path in its fontName element as soon as that element is
		/// read, so a missing or malformed font file makes the whole load fail. The field stays
		/// null if its section has no fontName.
		/// </summary>
		FontParameters mTitleFont = null;
        FontParameters mSubtitleFont = null;
		FontParameters mMenuFont  = null;

		public MainMenuParameters(string fileName)
		{
			LoadFromFile(fileName);
		}


		public void LoadFromFile(string fileName)
		{
			// Read in Xml
			XmlTextReader textReader = new XmlTextReader(fileName);
			// No external DTDs or entities are fetched while reading.
			textReader.XmlResolver = null;
			try
			{
				while(textReader.Read())
				{
					XmlNodeType nType = textReader.NodeType;
					// Only start tags are examined here, and everything inside a section is
					// consumed by its read method, so a title, menu or subtitle tag nested in
					// another section never reaches this switch. Sections may come in any order,
					// and a repeated section overwrites the values it contains.
					if ( nType == XmlNodeType.Element )
						switch (textReader.Name)
						{
							case cTitle:
								ReadTitle(textReader);
								break;
							case cMenu:
								ReadMenu(textReader);
								break;
	                        case cSubtitle:
	                            ReadSubtitle(textReader);
	                            break;
						}
					
				}
			}
			finally
			{
				// Don't forget to clean up the xmltextreader handle
				textReader.Close();
				textReader = null;
			}
		}

		/// <summary>
		/// Reads the title section; the reader is left on its end tag.
		/// </summary>
		private void ReadTitle(XmlTextReader textReader)
		{
			// level counts the open child elements below the section's start tag, which is where
			// the reader sits when this is called. For
			// <title><string>Hi</string><posX>5</posX></title> it goes 1, 0, 1, 0, and then -1 at
			// </title>, which ends the method.
			int level = 0;
			string elementName = "";

			while (textReader.Read())
			{
				switch (textReader.NodeType)
				{
					case XmlNodeType.Element:
						elementName = textReader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!textReader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text:
						switch (elementName)
						{
							case cTitleString:
								mTitleString = textReader.Value;
								break;
							case cTitleFontName:
								// Loads the named font file right here, so the title font depends
								// on that file being readable when the menu file is read.
								mTitleFont = new FontParameters(textReader.Value);
								break;
							case cTitlePosX:
								// XmlConvert.ToInt32 throws FormatException on non-numeric text,
								// and the finally block in LoadFromFile still closes the reader.
								mTitlePos.X = XmlConvert.ToInt32(textReader.Value);
								break;
							case cTitlePosY:
								mTitlePos.Y = XmlConvert.ToInt32(textReader.Value);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						level--;
						break;
				}

				// This is checked after every node, so the method returns on the section's own end
				// tag and leaves the next Read to the caller.
				if (level < 0)
					return;
			}
		}

		/// <summary>
		/// Reads the subtitle section; the reader is left on its end tag.
		/// </summary>
		private void ReadSubtitle(XmlTextReader textReader)
		{
			// Uses the same level counting as ReadTitle, so subtitle fields are set only from
			// children of the subtitle element.
			int level = 0;
			string elementName = "";

			while (textReader.Read())
			{
				switch (textReader.NodeType)
				{
					case XmlNodeType.Element:
						elementName = textReader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!textReader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text:
						switch (elementName)
						{
							case cSubtitleString:
								mSubtitleString = textReader.Value;
								break;
							case cSubtitleFontName:
								mSubtitleFont = new FontParameters(textReader.Value);
								break;
							case cSubtitlePosX:
								mSubtitlePos.X = XmlConvert.ToInt32(textReader.Value);
								break;
							case cSubtitlePosY:
								mSubtitlePos.Y = XmlConvert.ToInt32(textReader.Value);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						level--;
						break;
				}

				if (level < 0)
					return;
			}
		}

		/// <summary>
		/// Reads the menu section; the reader is left on its end tag.
		/// </summary>
		private void ReadMenu(XmlTextReader textReader)
		{
			// Uses the same scheme as ReadTitle, with thirteen recognised child names; text under
			// any other child is ignored, and only that child's nesting is counted.
			int level = 0;
			string elementName = "";

			while (textReader.Read())
			{
				switch (textReader.NodeType)
				{
					case XmlNodeType.Element:
						elementName = textReader.Name;
						// An empty element (a null string as SaveToFile writes it) has no end tag.
						if (!textReader.IsEmptyElement)
							level++;
						break;
					case XmlNodeType.Text:
						switch (elementName)
						{
							case cMenuCampaignString:
								mCampaignString = textReader.Value;
								break;
							case cMenuSkirmishString:
								mSkirmishString = textReader.Value;
								break;
							case cMenuOptionsString:
								mOptionsString = textReader.Value;
								break;
							case cMenuDemoString:
								mDemoString = textReader.Value;
								break;
							case cMenuExitString:
								mExitString = textReader.Value;
								break;
							case cMenuCampaignShortcut:
								mCampaignShortcut = textReader.Value;
								break;
							case cMenuSkirmishShortcut:
								mSkirmishShortcut = textReader.Value;
								break;
							case cMenuOptionsShortcut:
								mOptionsShortcut = textReader.Value;
								break;
							case cMenuDemoShortcut:
								mDemoShortcut = textReader.Value;
								break;
							case cMenuExitShortcut:
								mExitShortcut = textReader.Value;
								break;
							case cMenuFontName:
								mMenuFont = new FontParameters(textReader.Value);
								break;
							case cMenuPosX:
								mMenuPos.X = XmlConvert.ToInt32(textReader.Value);
								break;
							case cMenuPosY:
								mMenuPos.Y = XmlConvert.ToInt32(textReader.Value);
								break;
						}
						break;
					case XmlNodeType.EndElement:
						level--;
						break;
				}

				if (level < 0)
					return;
			}
		}

		/// <summary>
		/// Writes every field as an element, nulls included. The fontName elements always get the
		/// three fixed paths below rather than any path that was read, so a load followed by a save
		/// points the sections at those files.
		/// </summary>
		public void SaveToFile(string fileName)
		{
			// Set up Xml writer
			XmlTextWriter textWriter = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			textWriter.Formatting = Formatting.Indented;

			// File Header
			textWriter.WriteStartDocument();
			textWriter.WriteStartElement(MainMenuParameters.cMainMenu);

			// Title
			textWriter.WriteStartElement(cTitle);
			textWriter.WriteElementString(cTitleString, mTitleString);
            textWriter.WriteElementString(cTitleFontName, @"Data/GUI/MainMenu/TitleFont.xml");
			// Positions are written as plain integers to match the XmlConvert.ToInt32 parse on
			// load.
			textWriter.WriteElementString(cTitlePosX, XmlConvert.ToString(mTitlePos.X));
			textWriter.WriteElementString(cTitlePosY, XmlConvert.ToString(mTitlePos.Y));
            textWriter.WriteEndElement();

            // Subtitle
            textWriter.WriteStartElement(cSubtitle);
            textWriter.WriteElementString(cSubtitleString, mSubtitleString);
            textWriter.WriteElementString(cSubtitleFontName, @"Data/GUI/MainMenu/SubtitleFont.xml");
            textWriter.WriteElementString(cSubtitlePosX, XmlConvert.ToString(mSubtitlePos.X));
            textWriter.WriteElementString(cSubtitlePosY, XmlConvert.ToString(mSubtitlePos.Y));
			textWriter.WriteEndElement();
			
			// Menu
			textWriter.WriteStartElement(cMenu);

			textWriter.WriteElementString(cMenuCampaignString, mCampaignString);
			textWriter.WriteElementString(cMenuSkirmishString, mSkirmishString);
			textWriter.WriteElementString(cMenuOptionsString, mOptionsString);
			textWriter.WriteElementString(cMenuDemoString, mDemoString);
			textWriter.WriteElementString(cMenuExitString, mExitString);

			// Shortcuts are saved as the same Keys member names that were read.
			textWriter.WriteElementString(cMenuCampaignShortcut, mCampaignShortcut);
			textWriter.WriteElementString(cMenuSkirmishShortcut, mSkirmishShortcut);
			textWriter.WriteElementString(cMenuOptionsShortcut, mOptionsShortcut);
			textWriter.WriteElementString(cMenuDemoShortcut, mDemoShortcut);
			textWriter.WriteElementString(cMenuExitShortcut, mExitShortcut);

			textWriter.WriteElementString(cMenuFontName, @"Data/GUI/MainMenu/MenuFont.xml");

			textWriter.WriteElementString(cMenuPosX, XmlConvert.ToString(mMenuPos.X));
			textWriter.WriteElementString(cMenuPosY, XmlConvert.ToString(mMenuPos.Y));
			
			textWriter.WriteEndElement();

			// Closes the mainMenu root opened at the top; WriteEndDocument would also close any
			// element still left open.
			textWriter.WriteEndElement();
			textWriter.WriteEndDocument();

			textWriter.Flush();
			textWriter.Close();
			textWriter = null;
		}
		#endregion IXmlParameter Members


		// Main() simply generates an example MainMenu.xml
		private static void Main()
		{
			// Reads MainMenu.xml and writes it back in place, so its layout and its fontName paths
			// become the ones SaveToFile produces.
			MainMenuParameters mmp = new MainMenuParameters("Data/GUI/MainMenu.xml");
			mmp.SaveToFile("Data/GUI/MainMenu.xml");
		}
	} // end of class
} // end of namespace
