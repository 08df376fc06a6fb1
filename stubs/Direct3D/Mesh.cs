// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// Mesh: FromFile reads a text DirectX .x file (Mesh with its normals, texture coordinates and
// material list); the vertices go into a vertex buffer, faces are triangulated as fans, and
// DrawSubset draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	public struct Material
	{
		public Color Diffuse;
		public Color Ambient;
		public Color Specular;
		public Color Emissive;
		public float SpecularSharpness;
	}

	public struct ExtendedMaterial
	{
		public Material Material3D;
		/// <summary>The texture file named in the material, or null.</summary>
		public string TextureFilename;
	}

	public class Mesh : IDisposable
	{
		private readonly VertexBuffer mVertexBuffer;
		private readonly int[] mIndices;
		private readonly int[] mAttributes;

		private Mesh(VertexBuffer vertexBuffer, int numVertices, VertexFormats format, int[] indices, int[] attributes)
		{
			mVertexBuffer = vertexBuffer;
			NumberVertices = numVertices;
			VertexFormat = format;
			mIndices = indices;
			mAttributes = attributes;
		}

		public int NumberVertices { get; private set; }
		public int NumberFaces { get { return mAttributes.Length; } }
		public VertexFormats VertexFormat { get; private set; }

		/// <summary>The vertices: Position, then Normal and one Tex1 pair when the file has them (floats).</summary>
		public GraphicsStream LockVertexBuffer(LockFlags flags)
		{
			return mVertexBuffer.Lock(0, 0, flags);
		}

		public void UnlockVertexBuffer()
		{
			mVertexBuffer.Unlock();
		}

		/// <summary>Draws the faces of one material; here nothing is drawn.</summary>
		public void DrawSubset(int attributeId)
		{
		}

		public void Dispose()
		{
			mVertexBuffer.Dispose();
		}

		/// <summary>Reads a text .x file; throws FileNotFoundException when it is missing.</summary>
		public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
		{
			if (filename == null)
				throw new ArgumentNullException("filename");
			if (!File.Exists(filename))
				throw new FileNotFoundException("Mesh file not found: " + filename, filename);
			string text = File.ReadAllText(filename);
			// A binary or compressed .x file is refused here, while D3DX loads those as well as
			// text files.
			if (text.StartsWith("xof ") && text.Length >= 12 && text.Substring(8, 4) != "txt ")
				throw new InvalidDataException("Only text .x files are read: " + filename);

			XNode root = XNode.Parse(text);
			Dictionary<string, XNode> named = new Dictionary<string, XNode>();
			List<XNode> meshes = new List<XNode>();
			Collect(root, named, meshes);
			if (meshes.Count == 0)
				throw new InvalidDataException("No Mesh in " + filename);

			// The options argument is never read, so the pool, usage and 32-bit index choices it
			// makes in Direct3D have no effect here, and indices are kept as int whatever the
			// flags say.
			MeshBuilder builder = new MeshBuilder();
			foreach (XNode mesh in meshes)
				builder.Add(mesh, named);
			materials = builder.Materials.ToArray();
			return builder.Build(device);
		}

		private static void Collect(XNode node, Dictionary<string, XNode> named, List<XNode> meshes)
		{
			foreach (XNode child in node.Children)
			{
				if (child.Is("template"))
					continue;
				if (child.Name != null)
					named[child.Name] = child;
				if (child.Is("Mesh"))
					meshes.Add(child);
				else
					Collect(child, named, meshes);
			}
		}

		/// <summary>Gathers the vertices, triangles and materials of one or more Mesh objects.</summary>
		private class MeshBuilder
		{
			public readonly List<ExtendedMaterial> Materials = new List<ExtendedMaterial>();
			private readonly List<Vector3> mPositions = new List<Vector3>();
			private readonly List<Vector3> mNormals = new List<Vector3>();
			private readonly List<float[]> mTexCoords = new List<float[]>();
			private readonly List<int> mIndices = new List<int>();
			private readonly List<int> mAttributes = new List<int>();
			private bool mAllNormals = true;
			private bool mAllTexCoords = true;

			public void Add(XNode mesh, Dictionary<string, XNode> named)
			{
				int baseVertex = mPositions.Count;
				int baseMaterial = Materials.Count;
				Numbers v = new Numbers(mesh);
				int numVertices = v.Int();
				for (int i = 0; i < numVertices; i++)
					mPositions.Add(new Vector3(v.Float(), v.Float(), v.Float()));
				List<int[]> faces = ReadFaces(v);

				Vector3[] normals = null;
				float[][] texCoords = null;
				int[] faceMaterials = null;
				foreach (XNode child in mesh.Children)
				{
					if (child.Is("MeshNormals"))
						normals = ReadNormals(child, faces, numVertices);
					else if (child.Is("MeshTextureCoords"))
					{
						Numbers t = new Numbers(child);
						int n = t.Int();
						if (n == numVertices)
						{
							texCoords = new float[n][];
							for (int i = 0; i < n; i++)
								texCoords[i] = new float[] { t.Float(), t.Float() };
						}
					}
					else if (child.Is("MeshMaterialList"))
						faceMaterials = ReadMaterialList(child, named, faces.Count);
				}
				if (faceMaterials == null)
				{
					Materials.Add(DefaultMaterial());
					faceMaterials = new int[faces.Count];
				}

				mAllNormals &= normals != null;
				mAllTexCoords &= texCoords != null;
				for (int i = 0; i < numVertices; i++)
				{
					mNormals.Add(normals != null ? normals[i] : new Vector3(0, 0, 0));
					mTexCoords.Add(texCoords != null ? texCoords[i] : new float[2]);
				}
				for (int f = 0; f < faces.Count; f++)
				{
					int[] face = faces[f];
					for (int k = 1; k + 1 < face.Length; k++)
					{
						mIndices.Add(baseVertex + Check(face[0], numVertices));
						mIndices.Add(baseVertex + Check(face[k], numVertices));
						mIndices.Add(baseVertex + Check(face[k + 1], numVertices));
						mAttributes.Add(baseMaterial + faceMaterials[f]);
					}
				}
			}

			private static int Check(int index, int count)
			{
				if (index < 0 || index >= count)
					throw new InvalidDataException("Face index " + index + " outside the " + count + " vertices.");
				return index;
			}

			private static List<int[]> ReadFaces(Numbers v)
			{
				List<int[]> faces = new List<int[]>();
				int numFaces = v.Int();
				for (int f = 0; f < numFaces && !v.AtEnd; f++)
				{
					int[] face = new int[v.Int()];
					for (int k = 0; k < face.Length; k++)
						face[k] = v.Int();
					faces.Add(face);
				}
				return faces;
			}

			/// <summary>Per-vertex normals: each face corner's normal is given to the corner's vertex.</summary>
			private static Vector3[] ReadNormals(XNode node, List<int[]> faces, int numVertices)
			{
				Numbers n = new Numbers(node);
				int count = n.Int();
				Vector3[] list = new Vector3[count];
				for (int i = 0; i < count; i++)
					list[i] = new Vector3(n.Float(), n.Float(), n.Float());
				List<int[]> normalFaces = ReadFaces(n);
				Vector3[] result = new Vector3[numVertices];
				if (normalFaces.Count == 0 && count == numVertices)
					return list;
				for (int f = 0; f < faces.Count && f < normalFaces.Count; f++)
				{
					for (int k = 0; k < faces[f].Length && k < normalFaces[f].Length; k++)
					{
						int vertex = faces[f][k];
						int normal = normalFaces[f][k];
						if (vertex >= 0 && vertex < numVertices && normal >= 0 && normal < count)
							result[vertex] = list[normal];
					}
				}
				return result;
			}

			/// <summary>Adds the list's materials; returns each face's material index (within the list).</summary>
			private int[] ReadMaterialList(XNode node, Dictionary<string, XNode> named, int numFaces)
			{
				Numbers n = new Numbers(node);
				int numMaterials = n.Int();
				int numIndexes = n.Int();
				int[] faceMaterials = new int[numFaces];
				int last = 0;
				for (int f = 0; f < numFaces; f++)
				{
					// Fewer indexes than faces: the last one holds for the rest.
					if (f < numIndexes && !n.AtEnd)
						last = n.Int();
					faceMaterials[f] = Math.Max(0, Math.Min(last, Math.Max(0, numMaterials - 1)));
				}

				int added = 0;
				foreach (XNode child in node.Children)
				{
					XNode material = child;
					if (child.Type == "" && child.Words.Count > 0 && named.ContainsKey(child.Words[0]))
						material = named[child.Words[0]];
					if (!material.Is("Material"))
						continue;
					Materials.Add(ReadMaterial(material));
					added++;
				}
				for (; added < Math.Max(1, numMaterials); added++)
					Materials.Add(DefaultMaterial());
				return faceMaterials;
			}

			private static ExtendedMaterial ReadMaterial(XNode node)
			{
				Numbers n = new Numbers(node);
				ExtendedMaterial result = new ExtendedMaterial();
				float r = n.Float(), g = n.Float(), b = n.Float(), a = n.Float();
				result.Material3D.Diffuse = ToColor(a, r, g, b);
				result.Material3D.SpecularSharpness = n.Float();
				result.Material3D.Specular = ToColor(1, n.Float(), n.Float(), n.Float());
				result.Material3D.Emissive = ToColor(1, n.Float(), n.Float(), n.Float());
				foreach (XNode child in node.Children)
				{
					if (child.Is("TextureFilename") && child.Strings.Count > 0)
						result.TextureFilename = child.Strings[0];
				}
				return result;
			}

			private static ExtendedMaterial DefaultMaterial()
			{
				ExtendedMaterial result = new ExtendedMaterial();
				result.Material3D.Diffuse = Color.White;
				result.Material3D.Specular = Color.Black;
				result.Material3D.Emissive = Color.Black;
				return result;
			}

			private static Color ToColor(float a, float r, float g, float b)
			{
				return Color.FromArgb(ToByte(a), ToByte(r), ToByte(g), ToByte(b));
			}

			private static int ToByte(float value)
			{
				return (int)Math.Round(Math.Max(0.0f, Math.Min(1.0f, value)) * 255.0f);
			}

			public Mesh Build(Device device)
			{
				VertexFormats format = VertexFormats.Position;
				int floats = 3;
				if (mAllNormals)
				{
					format |= VertexFormats.Normal;
					floats += 3;
				}
				if (mAllTexCoords)
				{
					format |= VertexFormats.Texture1;
					floats += 2;
				}
				float[] data = new float[mPositions.Count * floats];
				int p = 0;
				for (int i = 0; i < mPositions.Count; i++)
				{
					data[p++] = mPositions[i].X;
					data[p++] = mPositions[i].Y;
					data[p++] = mPositions[i].Z;
					if (mAllNormals)
					{
						data[p++] = mNormals[i].X;
						data[p++] = mNormals[i].Y;
						data[p++] = mNormals[i].Z;
					}
					if (mAllTexCoords)
					{
						data[p++] = mTexCoords[i][0];
						data[p++] = mTexCoords[i][1];
					}
				}
				VertexBuffer vb = new VertexBuffer(device, data.Length * sizeof(float), Usage.None, format, Pool.Managed);
				if (data.Length > 0)
					vb.SetData(data, 0, LockFlags.None);
				return new Mesh(vb, mPositions.Count, format, mIndices.ToArray(), mAttributes.ToArray());
			}
		}

		/// <summary>Reads a node's numeric values in order; missing values read as 0.</summary>
		private class Numbers
		{
			private readonly List<string> mWords;
			private int mNext;

			public Numbers(XNode node)
			{
				mWords = node.Words;
			}

			public bool AtEnd { get { return mNext >= mWords.Count; } }

			public float Float()
			{
				if (mNext >= mWords.Count)
					return 0.0f;
				float value;
				if (!float.TryParse(mWords[mNext++], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					throw new InvalidDataException("Not a number in the .x file: " + mWords[mNext - 1]);
				return value;
			}

			public int Int()
			{
				return (int)Float();
			}
		}

		/// <summary>One object of a text .x file: type, optional name, its data values and nested objects.</summary>
		private class XNode
		{
			public string Type;
			public string Name;
			public readonly List<string> Words = new List<string>();
			public readonly List<string> Strings = new List<string>();
			public readonly List<XNode> Children = new List<XNode>();

			public bool Is(string type)
			{
				return string.Equals(Type, type, StringComparison.OrdinalIgnoreCase);
			}

			public static XNode Parse(string text)
			{
				List<string> tokens = Tokenize(text);
				XNode root = new XNode();
				root.Type = "";
				int i = 0;
				while (i < tokens.Count)
				{
					root.ParseBody(tokens, ref i);
					i++; // a stray closing brace at the top level
				}
				return root;
			}

			private static bool IsWord(string token)
			{
				return token != "{" && token != "}" && token[0] != '"';
			}

			private static bool IsNumber(string token)
			{
				char c = token[0];
				return char.IsDigit(c) || c == '-' || c == '+' || c == '.';
			}

			/// <summary>Reads values and nested objects up to the closing brace (left at i).</summary>
			private void ParseBody(List<string> tokens, ref int i)
			{
				while (i < tokens.Count && tokens[i] != "}")
				{
					string t = tokens[i];
					if (t == "{")
					{
						// A reference to a named object: { name }
						XNode child = new XNode();
						child.Type = "";
						i++;
						child.ParseBody(tokens, ref i);
						i++;
						Children.Add(child);
					}
					else if (t[0] == '"')
					{
						Strings.Add(t.Substring(1));
						i++;
					}
					else if (!IsNumber(t) && i + 1 < tokens.Count && tokens[i + 1] == "{")
					{
						i = ParseChild(tokens, i + 2, t, null);
					}
					else if (!IsNumber(t) && i + 2 < tokens.Count && IsWord(tokens[i + 1]) && tokens[i + 2] == "{")
					{
						i = ParseChild(tokens, i + 3, t, tokens[i + 1]);
					}
					else
					{
						Words.Add(t);
						i++;
					}
				}
			}

			private int ParseChild(List<string> tokens, int i, string type, string name)
			{
				XNode child = new XNode();
				child.Type = type;
				child.Name = name;
				child.ParseBody(tokens, ref i);
				Children.Add(child);
				return i + 1;
			}

			/// <summary>Braces, quoted strings (kept with a leading quote) and words; ';' ',' and comments drop out.</summary>
			private static List<string> Tokenize(string text)
			{
				List<string> tokens = new List<string>();
				int i = 0;
				if (text.StartsWith("xof "))
				{
					while (i < text.Length && text[i] != '\n')
						i++;
				}
				StringBuilder word = new StringBuilder();
				while (i < text.Length)
				{
					char c = text[i];
					if (c == '#' || (c == '/' && i + 1 < text.Length && text[i + 1] == '/'))
					{
						while (i < text.Length && text[i] != '\n')
							i++;
					}
					else if (c == '{' || c == '}')
					{
						tokens.Add(c.ToString());
						i++;
					}
					else if (c == '"')
					{
						int end = text.IndexOf('"', i + 1);
						if (end < 0)
							end = text.Length;
						tokens.Add("\"" + text.Substring(i + 1, end - i - 1));
						i = end + 1;
					}
					else if (char.IsWhiteSpace(c) || c == ';' || c == ',')
					{
						i++;
					}
					else
					{
						word.Length = 0;
						while (i < text.Length && !char.IsWhiteSpace(text[i]) && "{};,\"".IndexOf(text[i]) < 0)
							word.Append(text[i++]);
						tokens.Add(word.ToString());
					}
				}
				return tokens;
			}
		}
	}
}
