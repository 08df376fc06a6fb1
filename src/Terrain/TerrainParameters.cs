/*
 * Holds a terrain's settings: a height-map file with its scales and tile size, a coefficient file
 * with its sub-object size and shadow flags, four texture names, and a set of integer begin/end
 * values. It moves them between fields and an XML file. The constructor calls LoadFromFile, which
 * streams the document with XmlTextReader. On meeting a heightMap, prt or textures element, it
 * hands the same reader to the matching Read method, which consumes that section's children up to
 * its end tag and then returns control to the outer loop. SaveToFile writes the same element names
 * back under a terrain root. Fields are assigned only inside the three Read methods, and the
 * public properties are read-only.
 */
using System;
using System.Xml;

namespace DaltaVia.Terrain
{
    /// <summary>
    /// Values change only through LoadFromFile, directly or via the constructor, so a settings
    /// change at runtime means reloading from a file.
    /// </summary>
    public class TerrainParameters : DaltaVia.Helpers.IXmlParameter
    {
        /// <summary>
        /// Root element name, written only by SaveToFile; LoadFromFile never checks it.
        /// </summary>
        private const string cTerrain = "terrain";

        /// <summary>
        /// Section names: LoadFromFile dispatches on these and SaveToFile writes them, so both
        /// directions share one spelling.
        /// </summary>
        private const string cHeightMap = "heightMap";
        private const string cPRT       = "prt";
        private const string cTextures  = "textures";

        /// <summary>
        /// These element names are the file format for reading and writing alike; renaming one
        /// makes older files lose that value on load without an error, because unrecognised
        /// elements are skipped.
        /// </summary>
        private const string cHeightMapFileName   = "fileName";
        private const string cHeightMapHeightScale = "heightScale";
        private const string cHeightMapWidthScale = "widthScale";
        private const string cHeightMapTileSize  = "tileSize";

        private const string cPRTCoeffFileName = "coeffFileName";
        private const string cPRTSubObjectSize = "subObjectSize";
        private const string cPRTCastsShadow = "castsShadow";
        private const string cPRTReceivesShadow = "receivesShadow";

        private const string cHeightTexture1 = "heightTexture1";
        private const string cHeightTexture2 = "heightTexture2";
        private const string cHeightTexture3 = "heightTexture3";
        private const string cSteepTexture   = "steepTexture";

        private const string cTransition1Begin = "transition1Begin";
        private const string cTransition2Begin = "transition2Begin";
        private const string cTransition1End   = "transition1End";
        private const string cTransition2End   = "transition2End";
        private const string cSteep1Begin      = "steep1Begin";
        private const string cSteep2Begin      = "steep2Begin";
        private const string cSteep1End        = "steep1End";
        private const string cSteep2End        = "steep2End";

        private const string cAngleBegin       = "angleBegin";
        private const string cAngleEnd         = "angleEnd";

        #region member fields
        string mHeightMapFileName;
        float  mHeightScale;
        float  mWidthScale;
        int mTileSize;

        string mPRTCoeffFileName;
        int mPRTSubObjectSize;
        bool mPRTCastsShadow;
        bool mPRTReceivesShadow;

        string mHeightTexture1;
        string mHeightTexture2;
        string mHeightTexture3;
        string mSteepTexture;

        /// <summary>
        /// Integer begin/end pairs read from the textures section; they are stored as given, with
        /// no check that a begin lies below its end or within any range.
        /// </summary>
        int mTransition1Begin;
        int mTransition2Begin;
        int mTransition1End;
        int mTransition2End;
        int mSteep1Begin;
        int mSteep1End;
        int mSteep2Begin;
        int mSteep2End;
        int mAngleBegin;
        int mAngleEnd;
        #endregion

        #region properties          
        public string HeightMapFileName { get { return mHeightMapFileName;  } }
        public string PRTCoeffFileName { get { return mPRTCoeffFileName;  } }

        public float HeightScale { get { return mHeightScale; } } 
        public float WidthScale { get { return mWidthScale; } } 
        public int TileSize { get { return mTileSize; } } 

        public int PRTSubObjectSize { get { return mPRTSubObjectSize; } }
        public bool PRTCastsShadow { get { return mPRTCastsShadow; } }
        public bool PRTReceivesShadow { get { return mPRTReceivesShadow; } }

        public string HeightTexture1 {get {return mHeightTexture1;}}
        public string HeightTexture2  {get {return mHeightTexture2;}}
        public string HeightTexture3  {get {return mHeightTexture3;}}
        public string  SteepTexture { get {return mSteepTexture;}}

        public int Transition1Begin {get {return mTransition1Begin;}}
        public int Transition2Begin {get {return mTransition2Begin;}}
        public int Transition1End {get {return mTransition1End;}}
        public int Transition2End{get {return mTransition2End;}}
        public int Steep1Begin {get {return mSteep1Begin;}}
        public int Steep2Begin {get {return mSteep2Begin;}}
        public int Steep1End {get {return mSteep1End;}}
        public int Steep2End {get {return mSteep2End;}}

        public int AngleBegin { get {return mAngleBegin; } }
        public int AngleEnd { get {return mAngleEnd; } }
        #endregion

        #region constructors
        
        /// <summary>
        /// Loading happens at construction, so an unreadable or malformed file throws here;
        /// settings absent from the file leave their fields at null, zero or false.
        /// </summary>
        public TerrainParameters(string fileName)
        {
            LoadFromFile(fileName);
         }
        #endregion

        #region reading
        /// <summary>
        /// Reads a heightMap section's children and expects the reader to stand on that element's
        /// start tag, as LoadFromFile leaves it. depth counts open child elements. For
        /// &lt;heightMap&gt;&lt;tileSize&gt;64&lt;/tileSize&gt;&lt;/heightMap&gt;, the tileSize
        /// start tag raises depth to 1, its text sets mTileSize to 64, and its end tag returns
        /// depth to 0. The heightMap end tag then makes depth -1, which returns with the reader on
        /// that end tag so the outer loop resumes after the section.
        /// </summary>
        private void ReadHeightMap(XmlTextReader reader)
        {
            int depth = 0; 
            String name = "";

            while (reader.Read())
            {
                // get node type and do something according to this
                XmlNodeType NodeType = reader.NodeType;
                switch (NodeType) 
                {
                    case XmlNodeType.Element:
                        name = reader.Name;
                        // Child elements are assumed not to nest further. Text is assigned to the
                        // most recently opened element name.
                        // An empty element (a null string as SaveToFile writes it) has no end tag.
                        if (!reader.IsEmptyElement)
                            depth++;
                        break;

                    // Indentation between tags arrives as Whitespace nodes, which no case handles,
                    // so only element text reaches this branch.
                    case  XmlNodeType.Text:
                        // String.IsInterned returns the pooled instance for a name equal to one of
                        // the constants, since literals are pooled, or null when no equal string
                        // is pooled; either way a name matching no constant selects no case, so
                        // its text is dropped.
                        switch (String.IsInterned(name)) 
                        {
                            case cHeightMapFileName:
                                mHeightMapFileName = reader.Value;
                                break;
                            case cHeightMapHeightScale:
                                // XmlConvert parses the culture-independent XML number format
                                // regardless of the current culture; malformed text throws
                                // FormatException, which leaves LoadFromFile and the constructor
                                // with the fields read so far already assigned.
                                mHeightScale = XmlConvert.ToSingle(reader.Value);
                                break;
                            case cHeightMapWidthScale:
                                mWidthScale = XmlConvert.ToSingle(reader.Value);
                                break;
                            case cHeightMapTileSize:
                                mTileSize = XmlConvert.ToInt32(reader.Value);
                                break;
                        }
                        break;

                    // Handles both a child's end tag and the section's own end tag; the second is
                    // what drives depth below zero.
                    case XmlNodeType.EndElement:
                        depth--;
                        break;
                    case XmlNodeType.XmlDeclaration: 
                        break;
                }
                //if we have a node parent count = 0, the node node is written and the method can alos terminate
                if (depth < 0)
                    return;
            }
        }
        /// <summary>
        /// Same depth-counting walk as ReadHeightMap, filling the coefficient-file settings from a
        /// prt section. XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws on any other
        /// text; the values SaveToFile writes with XmlConvert.ToString are among these.
        /// </summary>
        private void ReadPRT(XmlTextReader reader)
        {
            int depth = 0; 
            String name = "";

            while (reader.Read())
            {
                // get node type and do something according to this
                XmlNodeType NodeType = reader.NodeType;
                switch (NodeType) 
                {
                    case XmlNodeType.Element:
                        name = reader.Name;
                        // An empty element (a null string as SaveToFile writes it) has no end tag.
                        if (!reader.IsEmptyElement)
                            depth++;
                        break;

                    case  XmlNodeType.Text:
                        switch (String.IsInterned(name)) 
                        {
                            case cPRTCoeffFileName:
                                mPRTCoeffFileName = reader.Value;
                                break;
                            case cPRTSubObjectSize:
                                mPRTSubObjectSize = XmlConvert.ToInt32(reader.Value);
                                break;
                            case cPRTCastsShadow:
                                mPRTCastsShadow = XmlConvert.ToBoolean(reader.Value);
                                break;
                            case cPRTReceivesShadow:
                                mPRTReceivesShadow = XmlConvert.ToBoolean(reader.Value);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        depth--;
                        break;
                    case XmlNodeType.XmlDeclaration: 
                        break;
                }
                //if we have a node parent count = 0, the node node is written and the method can always terminate
                if (depth < 0)
                    return;
            }
        }


        /// <summary>
        /// Name-to-index table shared by all instances; it is built on the first ReadTextures call
        /// and reused by every later load.
        /// </summary>
        static System.Collections.Hashtable ht = null;
        private void ReadTextures(XmlTextReader reader)
        {            
            if (ht == null)
            {
                // for inreasing string iteration speed, convert to int
                ht = new System.Collections.Hashtable(28, 0.5f);
                ht.Add(cHeightTexture1, 0);
                ht.Add(cHeightTexture2, 1);
                ht.Add(cHeightTexture3, 2);
                ht.Add(cSteepTexture, 3);   
                ht.Add(cTransition1Begin, 4);   
                ht.Add(cTransition2Begin, 5);   
                ht.Add(cTransition1End, 6);   
                ht.Add(cTransition2End, 7);   
                ht.Add(cSteep1Begin, 8);   
                ht.Add(cSteep2Begin, 9);   
                ht.Add(cSteep1End, 10);   
                ht.Add(cSteep2End, 11);
                ht.Add(cAngleBegin, 12);
                ht.Add(cAngleEnd, 13);
            }

            // Same depth counting as the other two readers: the textures end tag takes depth to -1
            // and ends the method.
            int depth = 0; 
            String name = "";
            while (reader.Read())
            {
                // get node type and do something according to this
                XmlNodeType NodeType = reader.NodeType;
                switch (NodeType) 
                {
                    case XmlNodeType.Element:
                        name = reader.Name;
                        // An empty element (a null string as SaveToFile writes it) has no end tag.
                        if (!reader.IsEmptyElement)
                            depth++;
                        break;

                    case  XmlNodeType.Text:
                        // The Hashtable indexer yields null for a missing key, so text under an
                        // element absent from ht is ignored instead of reaching the cast.
                        object index = (name != null) ? ht[name] : null;
                        if (index == null)
                            break;
                        // Unboxes the stored index; this cast relies on every entry having been
                        // added as an int, as all of them above are.
                        switch ((int)index) 
                        {
                            case 0: // heightTexture1
                                mHeightTexture1 = reader.Value;
                                break;
                            case 1: // heightTexture2
                                mHeightTexture2 = reader.Value;
                                break;
                            case 2: // heightTexture3
                                mHeightTexture3 = reader.Value;
                                break;
                            case 3: // steepTexture
                                mSteepTexture = reader.Value;
                                break;
                            case 4: // transition1Begin
                                mTransition1Begin = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 5: // transition2Begin
                                mTransition2Begin = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 6: // transition1End
                                mTransition1End = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 7:// transition2End
                                mTransition2End = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 8:// steep1Begin
                                mSteep1Begin = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 9:// steep2Begin
                                mSteep2Begin = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 10:// steep1End
                                mSteep1End = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 11:// steep2End
                                mSteep2End = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 12:// angleBegin
                                mAngleBegin = XmlConvert.ToInt32(reader.Value);
                                break;
                            case 13:// angleEnd
                                mAngleEnd = XmlConvert.ToInt32(reader.Value);
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        depth--;
                        break;

                    case XmlNodeType.XmlDeclaration: 
                        break;
                }
                //if we have a node parent count = 0, the node node is written and the method can always terminate
                if (depth < 0)
                    return;
            }
        }

        /// <summary>
        /// Fills fields from an XML file. It acts on elements named heightMap, prt or textures at
        /// whatever depth and in whatever order they appear. A section present twice is read twice,
        /// with later values overwriting earlier ones. Settings absent from the file keep their
        /// current field values, so calling this on an existing instance lays the file's values
        /// over the current ones.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(fileName);
            // With no resolver, the reader does not fetch external resources such as a referenced
            // DTD.
            reader.XmlResolver = null;
            // read xml tree
            try
            {
                while (reader.Read())
                {
                    // get node type and do something according to this
                    XmlNodeType NodeType = reader.NodeType;
                    if (NodeType == XmlNodeType.Element) 
                    {
                        // Dispatches by name through String.IsInterned as the section readers do;
                        // a section reader returns on its section's end tag, so this loop next
                        // sees the following sibling.
                        switch (String.IsInterned(reader.Name)) 
                        {
                            case cHeightMap:
                                ReadHeightMap(reader);
                                break;
                            case cPRT:
                                ReadPRT(reader);
                                break;
                            case cTextures:
                                ReadTextures(reader);
                                break;                            
                        }
                    }
                }
            }
            finally
            {
                // Runs whether reading finished or a Read method threw on bad text, so the file is
                // closed either way; any exception still propagates to the caller.
                reader.Close();
                reader = null;
            }
        }
        #endregion

        #region writing
        /// <summary>
        /// Writes every field as a terrain document, replacing the file at fileName. Section and
        /// element names are those LoadFromFile and the Read methods match, so each value written
        /// here is picked up again on load.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8); 
            // Indented output adds whitespace between tags; on reading this arrives as Whitespace
            // nodes, which the Read methods skip.
            writer.Formatting = Formatting.Indented;    // indent the xml output text

            writer.WriteStartDocument();
            writer.WriteStartElement(cTerrain); 

            writer.WriteStartElement(cHeightMap);
            writer.WriteElementString(cHeightMapFileName, mHeightMapFileName);
            writer.WriteElementString(cHeightMapHeightScale, XmlConvert.ToString(mHeightScale));
            writer.WriteElementString(cHeightMapWidthScale, XmlConvert.ToString(mWidthScale));
            // Integers and floats go through XmlConvert so the text is in the same
            // culture-independent form the readers parse.
            writer.WriteElementString(cHeightMapTileSize, XmlConvert.ToString(mTileSize));  
            writer.WriteEndElement();

            writer.WriteStartElement(cPRT);
            writer.WriteElementString(cPRTCoeffFileName, mPRTCoeffFileName);
            writer.WriteElementString(cPRTSubObjectSize, XmlConvert.ToString(mPRTSubObjectSize));  
            writer.WriteElementString(cPRTCastsShadow, XmlConvert.ToString(mPRTCastsShadow));  
            writer.WriteElementString(cPRTReceivesShadow, XmlConvert.ToString(mPRTReceivesShadow));  
            writer.WriteEndElement();

            writer.WriteStartElement(cTextures);
            writer.WriteElementString(cHeightTexture1, mHeightTexture1);
            writer.WriteElementString(cHeightTexture2, mHeightTexture2);
            writer.WriteElementString(cHeightTexture3, mHeightTexture3);
            writer.WriteElementString(cSteepTexture, mSteepTexture);
            // Element order here differs from the table in ReadTextures; reading matches by name,
            // so order within a section does not affect the loaded values.
            writer.WriteElementString(cTransition1Begin, XmlConvert.ToString(mTransition1Begin));
            writer.WriteElementString(cTransition1End, XmlConvert.ToString(mTransition1End));
            writer.WriteElementString( cTransition2Begin, XmlConvert.ToString(mTransition2Begin));
            writer.WriteElementString( cTransition2End, XmlConvert.ToString(mTransition2End));
            writer.WriteElementString( cSteep1Begin, XmlConvert.ToString(mSteep1Begin));
            writer.WriteElementString( cSteep1End, XmlConvert.ToString(mSteep1End));
            writer.WriteElementString( cSteep2Begin, XmlConvert.ToString(mSteep2Begin));
            writer.WriteElementString( cSteep2End, XmlConvert.ToString(mSteep2End));
            writer.WriteElementString( cAngleBegin, XmlConvert.ToString(mAngleBegin));
            writer.WriteElementString( cAngleEnd, XmlConvert.ToString(mAngleEnd));
            writer.WriteEndElement();

            // Closes the terrain root opened at the start, after the three sections.
            writer.WriteEndElement();
            writer.WriteEndDocument();

            // Flush pushes buffered output to the file and Close releases it, so LoadFromFile can
            // open the same path afterwards.
            writer.Flush();
            writer.Close();
            writer = null;
        }
        #endregion

        /// <summary>
        /// Loads the demo level's terrain file and writes it back to the same path, rewriting it in
        /// indented form with every setting present. The relative path resolves against the current
        /// working directory. A missing or malformed file throws from the constructor before
        /// anything is written.
        /// </summary>
        private static void Main() 
        {

            TerrainParameters p = new TerrainParameters("Data/Levels/Demolevel/Terrain/Terrain.xml");
            p.SaveToFile("Data/Levels/Demolevel/Terrain/Terrain.xml");
        }
    }
}
