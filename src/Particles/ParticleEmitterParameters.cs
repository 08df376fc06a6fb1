/*
 * Reads a particle emitter's settings from an XML file into public fields: the file is scanned for
 * particleEmitter elements, and each one's children are copied by name. Fields with no matching
 * child keep their defaults of zero or null. A later particleEmitter element overwrites an earlier
 * one, and saving only prints a message.
 */
using System;
using System.Drawing;               //For Color
using System.Xml;                   //For Loading particle emmiters

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Helpers;

namespace DaltaVia.Particles
{
  public partial class ParticleEmitterParameters : IXmlParameter
  {
    public int Count;
    public Vector3 VelocityFrom;
    public Vector3 VelocityTo;
    public float StartFrom;
    public float StartTo;
    public float LifeFrom;
    public float LifeTo;
    public float FadeOutPercent;
    public int NrRepeats; //-1 = repeat forever
    public float Size;
    public string TextureName;
    public string BlendMode;
    public Color DiffuseColor;

    public ParticleEmitterParameters(string fileName)
    {
      LoadFromFile(fileName);
    }


    public void LoadFromFile(string fileName)
    {
      XmlTextReader reader = new XmlTextReader(fileName);
      // External entities and DTDs are not fetched, so only the file itself is read.
      reader.XmlResolver = null;

      try
      {
        while (reader.Read())
        {
          XmlNodeType nType = reader.NodeType;
          if (nType == XmlNodeType.Element)
          {
            // Elements outside a particleEmitter are skipped; ReadEmitter consumes its children,
            // so this loop never sees them.
            switch (reader.Name)
            {
              case "particleEmitter":
                ReadEmitter(reader);
                break;
            }
          }
        }
      }
      finally
      {
        // Runs even when a conversion throws, so the file is closed before the exception leaves
        // LoadFromFile.
        reader.Close();
        reader = null;
      }
    }
    /// <summary>
    /// Reads the children of a particleEmitter element into the fields; the colour channels are
    /// 0 to 255, alpha 255 when left out. The reader is left on the emitter's end tag.
    /// </summary>
    private void ReadEmitter(XmlTextReader reader)
    {
      // Counts open child elements: after <count>5</count> it is back at 0, and the emitter's own
      // end tag takes it to -1, which ends the loop.
      int nestLevel = 0;
      // Holds the name of the latest start tag, and each text node is matched against it.
      string tag = "";
      int a = 255, r = 0, g = 0, b = 0;

      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            tag = reader.Name;
            // An empty element has no end tag.
            if (!reader.IsEmptyElement)
              nestLevel++;
            break;
          // Whitespace between tags arrives as a separate node type, so only element values reach
          // this switch; a value that is not a valid number makes XmlConvert throw.
          case XmlNodeType.Text:
            switch (tag)
            {
              case "count": Count = XmlConvert.ToInt32(reader.Value); break;
              case "velocityFromX": VelocityFrom.X = XmlConvert.ToSingle(reader.Value); break;
              case "velocityFromY": VelocityFrom.Y = XmlConvert.ToSingle(reader.Value); break;
              case "velocityFromZ": VelocityFrom.Z = XmlConvert.ToSingle(reader.Value); break;
              case "velocityToX": VelocityTo.X = XmlConvert.ToSingle(reader.Value); break;
              case "velocityToY": VelocityTo.Y = XmlConvert.ToSingle(reader.Value); break;
              case "velocityToZ": VelocityTo.Z = XmlConvert.ToSingle(reader.Value); break;
              case "startFrom": StartFrom = XmlConvert.ToSingle(reader.Value); break;
              case "startTo": StartTo = XmlConvert.ToSingle(reader.Value); break;
              case "lifeFrom": LifeFrom = XmlConvert.ToSingle(reader.Value); break;
              case "lifeTo": LifeTo = XmlConvert.ToSingle(reader.Value); break;
              case "fadeOutPercent": FadeOutPercent = XmlConvert.ToSingle(reader.Value); break;
              case "nrRepeats": NrRepeats = XmlConvert.ToInt32(reader.Value); break;
              case "size": Size = XmlConvert.ToSingle(reader.Value); break;
              case "textureName": TextureName = reader.Value; break;
              case "blendMode": BlendMode = reader.Value; break;
              case "diffuseA": a = XmlConvert.ToInt32(reader.Value); break;
              case "diffuseR": r = XmlConvert.ToInt32(reader.Value); break;
              case "diffuseG": g = XmlConvert.ToInt32(reader.Value); break;
              case "diffuseB": b = XmlConvert.ToInt32(reader.Value); break;
            }
            break;
          case XmlNodeType.EndElement:
            nestLevel--;
            break;
        }

        if (nestLevel < 0) break;
      }

      // Built once after the emitter element ends, so the colour children may come in any order; a
      // channel outside 0 to 255 makes FromArgb throw.
      DiffuseColor = Color.FromArgb(a, r, g, b);
    }
    public void SaveToFile(string fileName)
    {
      System.Console.WriteLine("Save not implemented");
    }
    private static void Main()
    {
      ParticleEmitterParameters emitter = new ParticleEmitterParameters("Data/Levels/Demolevel/Particles/test.xml");
    }
  } //class
} //namespace
