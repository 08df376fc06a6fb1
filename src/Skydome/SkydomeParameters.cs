/*
 * Reads and writes a flat set of skydome settings as child elements of one XML element: texture
 * file names, dome geometry, sun size, day and night durations and cube map resolution. The
 * constructor fills the fields by calling LoadFromFile, and the read-only properties expose them.
 * SaveToFile writes them back under the same element names, which come from shared constants so
 * that saving and loading stay in step.
 */
using DaltaVia.Helpers;

namespace DaltaVia.Skydome
{
    public class SkydomeParameters : IXmlParameter
    {
        #region Constants

        /// <summary>
        /// Only SaveToFile uses the root name; LoadFromFile matches child names alone, so a file
        /// with a different root element still loads.
        /// </summary>
        private const string cSkydome = "skydome";
        private const string cSkydomeMap = "skydomeMap";
        private const string cSunMap = "sunMap";
        private const string cSunMask = "sunMask";
        private const string cMoonTexture = "moonTexture";
        private const string cNightSkyTexture = "nightSkyTexture";
        private const string cSkydomeRadius = "skydomeRadius";
        private const string cSkydomeHeightScale = "skydomeHeightScale";
        private const string cSkydomeSegments = "skydomeSegments";
        private const string cSkydomeRings = "skydomeRings";
        private const string cSunSize = "sunSize";
        /// <summary>
        /// These strings are the element names in the file, spelling included; changing one changes
        /// what is written and what is recognised, so existing files would stop supplying that
        /// value.
        /// </summary>
        private const string cDayLenght = "dayLenght";
        private const string cNightLenght = "nightLenght";
        private const string cCubeMapResolution = "cubeMapResolution";


        #endregion

		#region Private fields

		/// <summary>
		/// Only LoadFromFile sets these fields. An element missing from the file leaves its field
		/// as it was, which after construction is null for strings and 0 for numbers.
		/// </summary>
		private string mSkydomeMap;
        private string mSunMap;
        private string mSunMask;
        private string mMoonTexture;
        private string mNightSkyTexture;
        // Skydome.
        private double mSkydomeRadius;
        private double mSkydomeHeightScale;
        private int mSkydomeSegments;
        private int mSkydomeRings;
        // Sun.
        private double mSunSize;
        // Durations.
        private int mDayLenght;
        private int mNightLenght;
        // Cube.
        private int mCubeMapResolution;
        #endregion
        #region Public properties

        public string SkydomeMap
        {
            get {return mSkydomeMap;}
        }

        public string SunMap
        {
            get {return mSunMap;}
        }

        public string SunMask
        {
            get {return mSunMask;}
        }

        public string MoonTexture
        {
            get {return mMoonTexture;}
        }

        public string NightSkyTexture
        {
            get {return mNightSkyTexture;}
        }

        public double SkydomeRadius
        {
            get {return mSkydomeRadius;}
        }

        public double SkydomeHeightScale
        {
            get {return mSkydomeHeightScale;}
        }

        public int SkydomeSegments
        {
            get {return mSkydomeSegments;}
        }

        public int SkydomeRings
        {
            get {return mSkydomeRings;}
        }

        public double SunSize
        {
            get {return mSunSize;}
        }

        public int DayLenght
        {
            get {return mDayLenght;}
        }

        public int NightLenght
        {
            get {return mNightLenght;}
        }

        public int CubeMapResolution
        {
            get {return mCubeMapResolution;}
        }
        #endregion

        #region Constructor

		/// <summary>
		/// Loading runs during construction, so any file or parse exception from LoadFromFile
		/// leaves the constructor and no instance is returned.
		/// </summary>
		public SkydomeParameters(string fileName)
		{
            LoadFromFile(fileName);
		}
        #endregion

        #region Public methods

        public void LoadFromFile(string fileName)
        {
            System.Xml.XmlTextReader xmlOptions = new System.Xml.XmlTextReader( fileName );
            // Resources the document refers to, such as a DTD, are not fetched while reading.
            xmlOptions.XmlResolver = null;

			// Holds the most recently opened element name. Text is stored under that name, which
			// works because each value element holds only text and none are nested.
			string name = "";
			try
			{
				// A malformed document or a failed conversion throws out of this loop; the finally
				// block still closes the file, and fields assigned before the error keep their new
				// values.
				while(xmlOptions.Read())
				{
					switch(xmlOptions.NodeType)
					{
						case System.Xml.XmlNodeType.Element :
                            name = xmlOptions.Name;
							break;
						// Indentation between elements arrives as whitespace nodes, not Text, so
						// it falls to the default case; an empty element such as <sunMap /> has no
						// Text node and leaves its field unchanged.
						case System.Xml.XmlNodeType.Text : 
							// Unlisted names, including the root, are ignored; when an element
							// appears twice, the later text wins.
							switch(name)
							{
                                case cSkydomeMap:
                                    mSkydomeMap = xmlOptions.Value;
                                    break;
                                case cSunMap:
                                    mSunMap = xmlOptions.Value;
                                    break;
                                case cSunMask:
                                    mSunMask = xmlOptions.Value;
                                    break;
                                case cMoonTexture:
                                    mMoonTexture = xmlOptions.Value;
                                    break;
                                case cNightSkyTexture:
                                    mNightSkyTexture = xmlOptions.Value;
                                    break;
                                case cSkydomeRadius:
                                    // XmlConvert uses the invariant XML number format, so "1500.5"
                                    // reads the same under any machine locale, while "1,5" throws
                                    // FormatException.
                                    mSkydomeRadius = System.Xml.XmlConvert.ToDouble(xmlOptions.Value);
                                    break;
                                case cSkydomeHeightScale:
                                    mSkydomeHeightScale = System.Xml.XmlConvert.ToDouble(xmlOptions.Value);
                                    break;
                                case cSkydomeSegments:
                                    mSkydomeSegments = System.Xml.XmlConvert.ToInt32(xmlOptions.Value);
                                    break;
                                case cSkydomeRings:
                                    mSkydomeRings = System.Xml.XmlConvert.ToInt32(xmlOptions.Value);
                                    break;
                                case cSunSize:
                                    mSunSize = System.Xml.XmlConvert.ToDouble(xmlOptions.Value);
                                    break;
                                case cDayLenght:
                                    mDayLenght = System.Xml.XmlConvert.ToInt32(xmlOptions.Value);
                                    break;
                                case cNightLenght:
                                    mNightLenght = System.Xml.XmlConvert.ToInt32(xmlOptions.Value);
                                    break;
                                case cCubeMapResolution:
                                    mCubeMapResolution = System.Xml.XmlConvert.ToInt32(xmlOptions.Value);
                                    break;
							}
							break;
						default :
							break;
					}
				}
			}
			finally
			{
				// Runs after success or an exception and releases the file.
				xmlOptions.Close();
				xmlOptions = null;
			}
        }

        public void SaveToFile(string fileName)
        {
            // Creates or overwrites the file as UTF-8.
            System.Xml.XmlTextWriter xmlOptions = new System.Xml.XmlTextWriter( fileName, System.Text.Encoding.UTF8 );
            
            xmlOptions.Formatting = System.Xml.Formatting.Indented;
			xmlOptions.WriteStartDocument();

            xmlOptions.WriteStartElement( cSkydome );
            xmlOptions.WriteElementString(cSkydomeMap, mSkydomeMap);
            xmlOptions.WriteElementString(cSunMap, mSunMap);
            xmlOptions.WriteElementString(cSunMask, mSunMask);
            xmlOptions.WriteElementString(cMoonTexture, mMoonTexture);
            xmlOptions.WriteElementString(cNightSkyTexture, mNightSkyTexture);
            xmlOptions.WriteElementString(cSkydomeRadius, System.Xml.XmlConvert.ToString(mSkydomeRadius));
            xmlOptions.WriteElementString(cSkydomeHeightScale, System.Xml.XmlConvert.ToString(mSkydomeHeightScale));
            xmlOptions.WriteElementString(cSkydomeSegments, System.Xml.XmlConvert.ToString(mSkydomeSegments));
            xmlOptions.WriteElementString(cSkydomeRings, System.Xml.XmlConvert.ToString(mSkydomeRings));
            xmlOptions.WriteElementString(cSunSize, System.Xml.XmlConvert.ToString(mSunSize));
            xmlOptions.WriteElementString(cDayLenght, System.Xml.XmlConvert.ToString(mDayLenght));
            xmlOptions.WriteElementString(cNightLenght, System.Xml.XmlConvert.ToString(mNightLenght));
            xmlOptions.WriteElementString(cCubeMapResolution, System.Xml.XmlConvert.ToString(mCubeMapResolution));
            xmlOptions.WriteEndElement();
            // WriteEndDocument closes any element still open; Flush and Close then write the
            // buffered text out and release the file.
            xmlOptions.WriteEndDocument();
            xmlOptions.Flush();
            xmlOptions.Close();
            xmlOptions = null;
        }
        #endregion
	}
}
