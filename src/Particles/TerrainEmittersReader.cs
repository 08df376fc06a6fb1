using System;
using System.Xml;
using Microsoft.DirectX;

using DaltaVia.Helpers;

namespace DaltaVia.Particles
{
    /// <summary>
    /// Reads an xml file containing terrain emitter values,
    /// and adds them to a ParticleRenderer
    /// </summary>
    public class TerrainEmittersReader : IXmlParameter
    {
        private ParticleRenderer mRenderer;

        /// <summary>
        /// Initializes a new TerrainEmittersReader using the specified xml file name and renderer
        /// </summary>
        /// <param name="fileName">Name of the source xml file</param>
        /// <param name="renderer">Instance of ParticleRenderer</param>
        public TerrainEmittersReader(string fileName, ParticleRenderer renderer)
        {
            mRenderer = renderer;
            LoadFromFile(fileName);
        }

        /// <summary>
        /// Reads a node containing values for a single emitter
        /// </summary>
        /// <param name="reader">The xml reader in its current state, should be on an emitter node</param>
        private void ReadEmitter(XmlTextReader reader)
        {
            // The emitter element itself is already consumed, so its closing tag drives nestLevel
            // to -1 and ends the loop; each child element adds one and its end tag removes it
            // again.
            int nestLevel = 0;
            // Holds the most recent element name, so text is assigned to whichever tag opened
            // last; an unknown tag's text is ignored.
            string tag = "";

            // variables to store the parameters in
            string effect = null;
            // Any coordinate or time missing from the file stays zero, and a missing effect stays
            // null.
            float xFrom = 0;
            float yFrom = 0;
            float zFrom = 0;
            float xTo = 0;
            float yTo = 0;
            float zTo = 0;
            float startTime = 0;
            float endTime = 0;

            // read tag by tag
            while (reader.Read())
            {
                // what type of tag have we found?
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // set the name of the current tag
                        tag = reader.Name;
                        // An empty element has no end tag.
                        if (!reader.IsEmptyElement)
                            nestLevel++;
                        break;
                    case XmlNodeType.Text:
                        // update the appropriate variable based on the current tag
                        switch (tag)
                        {
                            case "effect": effect = reader.Value; break;
                            // XmlConvert parses with invariant culture, so "1.5" reads the same on
                            // every locale; malformed text throws FormatException out of the
                            // loader.
                            case "xFrom": xFrom = XmlConvert.ToSingle(reader.Value); break;
                            case "yFrom": yFrom = XmlConvert.ToSingle(reader.Value); break;
                            case "zFrom": zFrom = XmlConvert.ToSingle(reader.Value); break;
                            case "xTo": xTo = XmlConvert.ToSingle(reader.Value); break;
                            case "yTo": yTo = XmlConvert.ToSingle(reader.Value); break;
                            case "zTo": zTo = XmlConvert.ToSingle(reader.Value); break;
                            case "startTime": startTime = XmlConvert.ToSingle(reader.Value); break;
                            case "endTime": endTime = XmlConvert.ToSingle(reader.Value); break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        nestLevel--;
                        break;
                    // Attributes never appear as nodes from Read, so this case has no effect on
                    // the walk.
                    case XmlNodeType.Attribute:
                        break;
                }

                // do we need more nodes for this emitter?
                if (nestLevel < 0) break;
            }

            // create the vectors for this emitter and add it to the renderer
            Vector3 p = new Vector3(xFrom, yFrom, zFrom);
            Vector3 p2 = new Vector3(xTo, yTo, zTo);
            // The emitter is added even when the file ends before its closing tag, using whatever
            // values were read so far.
            mRenderer.AddTerrainEmitter(p, p2, startTime, endTime, effect);
        }

        /// <summary>
        /// Loads an xml file containing terrain emitters
        /// </summary>
        /// <param name="fileName">Name of the source xml file</param>
        public void LoadFromFile(string fileName)
        {
            // get an xml reader over the file
            XmlTextReader reader = new XmlTextReader(fileName);
            // Without a resolver, external DTDs and entities are not fetched while parsing.
            reader.XmlResolver = null;

            // read node by node
            try
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // do we have an element node?
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                // is it an emitter node?
                                // if so, read the emitter
                                case "emitter":
                                    // ReadEmitter advances the same reader past the emitter's end tag,
                                    // so the outer loop resumes at the next sibling.
                                    ReadEmitter(reader);
                                    break;
                            }
                            break;
                    }
                }
            }
            finally
            {
                reader.Close();
                // get the garbage collector to recover the reader
                reader = null;
            }
        }

        /// <summary>
        /// Class does not support writing to file!
        /// </summary>
        /// <param name="fileName">Name of the target file</param>
        public void SaveToFile(string fileName)
        {
            // Present only to satisfy IXmlParameter; nothing is written.
            Console.WriteLine("Save not implemented");
        }
    }
}
