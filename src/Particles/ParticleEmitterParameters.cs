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


    /// <summary>
    /// External entities are not resolved, since XmlResolver is null. Each particleEmitter element
    /// overwrites the fields, so the last one wins.
    /// </summary>
    public void LoadFromFile(string fileName)
    {
      XmlTextReader reader = new XmlTextReader(fileName);
      reader.XmlResolver = null;

      while (reader.Read())
      {
        XmlNodeType nType = reader.NodeType;
        if (nType == XmlNodeType.Element)
        {
          switch (reader.Name)
          {
            case "particleEmitter":
              ReadEmitter(reader);
              break;
          }
        }
      }
      reader.Close();
      reader = null;
    }
    public void SaveToFile(string fileName)
    {
      System.Console.WriteLine("Save not implemented");
    }
    private static void Main()
    {
      ParticleEmitterParameters emitter = new ParticleEmitterParameters("Data\\Levels\\Demolevel\\Particles\\test.xml");
    }
  } //class
} //namespace
