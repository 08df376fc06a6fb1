// Stand-in for Managed DirectX 9, the D3DX math helpers of namespace Microsoft.DirectX.Direct3D
// (ColorValue, ColorOperator, Geometry, IntersectInformation, SphericalHarmonics), written from the
// callers in this project. Only the members they call; the arithmetic is real.
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>A colour with float channels, 1.0 = full intensity.</summary>
	public struct ColorValue
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		/// <summary>An opaque colour (Alpha = 1).</summary>
		public ColorValue(float red, float green, float blue) : this(red, green, blue, 1.0f)
		{
		}

		public ColorValue(float red, float green, float blue, float alpha)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		public static ColorValue FromColor(Color color)
		{
			return new ColorValue(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
		}

		public Color ToColor()
		{
			return Color.FromArgb(ToByte(Alpha), ToByte(Red), ToByte(Green), ToByte(Blue));
		}

		internal static int ToByte(float channel)
		{
			int b = (int)Math.Round(channel * 255.0f);
			return b < 0 ? 0 : (b > 255 ? 255 : b);
		}
	}

	/// <summary>Colour arithmetic, channel by channel (alpha included).</summary>
	public sealed class ColorOperator
	{
		private ColorOperator()
		{
		}

		public static ColorValue Lerp(ColorValue a, ColorValue b, float s)
		{
			return new ColorValue(a.Red + (b.Red - a.Red) * s, a.Green + (b.Green - a.Green) * s,
				a.Blue + (b.Blue - a.Blue) * s, a.Alpha + (b.Alpha - a.Alpha) * s);
		}

		/// <summary>a at s = 0, b at s = 1; channels rounded and clamped to 0..255.</summary>
		public static Color Lerp(Color a, Color b, float s)
		{
			return Lerp(ColorValue.FromColor(a), ColorValue.FromColor(b), s).ToColor();
		}

		public static ColorValue Scale(ColorValue c, float s)
		{
			return new ColorValue(c.Red * s, c.Green * s, c.Blue * s, c.Alpha * s);
		}
	}

	/// <summary>
	/// Where a ray hit a triangle: Dist along the ray (in units of the ray direction's length),
	/// U and V barycentric weights of the second and third vertex (hit = p0 + U(p1-p0) + V(p2-p0)).
	/// </summary>
	public struct IntersectInformation
	{
		public float U;
		public float V;
		public float Dist;
	}

	/// <summary>Intersection and bounding helpers.</summary>
	public sealed class Geometry
	{
		private Geometry()
		{
		}

		/// <summary>
		/// True when the half-line from rayPosition along rayDirection meets the box [min, max]
		/// (slab test; a start inside the box counts).
		/// </summary>
		public static bool BoxBoundProbe(Vector3 min, Vector3 max, Vector3 rayPosition, Vector3 rayDirection)
		{
			float tNear = 0.0f;
			float tFar = float.MaxValue;
			return Slab(min.X, max.X, rayPosition.X, rayDirection.X, ref tNear, ref tFar)
				&& Slab(min.Y, max.Y, rayPosition.Y, rayDirection.Y, ref tNear, ref tFar)
				&& Slab(min.Z, max.Z, rayPosition.Z, rayDirection.Z, ref tNear, ref tFar);
		}

		private static bool Slab(float min, float max, float origin, float direction, ref float tNear, ref float tFar)
		{
			if (direction == 0.0f)
				return origin >= min && origin <= max;

			float t1 = (min - origin) / direction;
			float t2 = (max - origin) / direction;
			if (t1 > t2)
			{
				float t = t1;
				t1 = t2;
				t2 = t;
			}
			if (t1 > tNear)
				tNear = t1;
			if (t2 < tFar)
				tFar = t2;
			return tNear <= tFar;
		}

		/// <summary>
		/// Ray against the triangle p0 p1 p2, both faces (Moller-Trumbore). Only hits in front of
		/// the ray (Dist &gt; 0) count; on a miss hit is zeroed.
		/// </summary>
		public static bool IntersectTri(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 rayPosition, Vector3 rayDirection, out IntersectInformation hit)
		{
			hit = new IntersectInformation();

			Vector3 edge1 = p1 - p0;
			Vector3 edge2 = p2 - p0;
			Vector3 pvec = Vector3.Cross(rayDirection, edge2);
			float det = Vector3.Dot(edge1, pvec);
			if (det == 0.0f)
				return false;

			float invDet = 1.0f / det;
			Vector3 tvec = rayPosition - p0;
			float u = Vector3.Dot(tvec, pvec) * invDet;
			if (u < 0.0f || u > 1.0f)
				return false;

			Vector3 qvec = Vector3.Cross(tvec, edge1);
			float v = Vector3.Dot(rayDirection, qvec) * invDet;
			if (v < 0.0f || u + v > 1.0f)
				return false;

			float dist = Vector3.Dot(edge2, qvec) * invDet;
			if (dist <= 0.0f)
				return false;

			hit.U = u;
			hit.V = v;
			hit.Dist = dist;
			return true;
		}

		/// <summary>Centre = mean of the points, radius = largest distance from it.</summary>
		public static float ComputeBoundingSphere(Vector3[] points, out Vector3 center)
		{
			center = new Vector3();
			if (points == null || points.Length == 0)
				return 0.0f;

			for (int i = 0; i < points.Length; i++)
				center += points[i];
			center *= 1.0f / points.Length;

			float radiusSq = 0.0f;
			for (int i = 0; i < points.Length; i++)
				radiusSq = Math.Max(radiusSq, (points[i] - center).LengthSq());
			return (float)Math.Sqrt(radiusSq);
		}

		/// <summary>
		/// Reads numVertices vertices from the stream's current position (the position is each
		/// vertex's first 12 bytes; the stride comes from the vertex format).
		/// </summary>
		public static float ComputeBoundingSphere(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat, out Vector3 center)
		{
			return ComputeBoundingSphere(pointsFvf, numVertices, VertexSize(vertexFormat), out center);
		}

		public static float ComputeBoundingSphere(GraphicsStream points, int numVertices, int stride, out Vector3 center)
		{
			Vector3[] positions = new Vector3[numVertices];
			using (BinaryReader reader = new BinaryReader(points, Encoding.UTF8, true))
			{
				for (int i = 0; i < numVertices; i++)
				{
					positions[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
					if (stride > 12)
						reader.ReadBytes(stride - 12);
				}
			}
			return ComputeBoundingSphere(positions, out center);
		}

		/// <summary>Bytes per vertex of a flexible vertex format (D3DFVF bit layout).</summary>
		internal static int VertexSize(VertexFormats format)
		{
			int f = (int)format;
			int size = 0;
			switch (f & 0x400E)
			{
				case 0x002: size = 12; break;
				case 0x004: size = 16; break;
				case 0x006: size = 16; break;
				case 0x008: size = 20; break;
				case 0x00A: size = 24; break;
				case 0x00C: size = 28; break;
				case 0x00E: size = 32; break;
				case 0x4002: size = 16; break;
			}
			if ((f & 0x010) != 0)
				size += 12;
			if ((f & 0x020) != 0)
				size += 4;
			if ((f & 0x040) != 0)
				size += 4;
			if ((f & 0x080) != 0)
				size += 4;

			// Each texture set has 2 floats unless its two size bits (from bit 16) say 3, 4 or 1.
			int sets = (f & 0xF00) >> 8;
			for (int i = 0; i < sets; i++)
			{
				int code = (f >> (16 + 2 * i)) & 3;
				size += (code == 0 ? 2 : code == 1 ? 3 : code == 2 ? 4 : 1) * 4;
			}
			return size;
		}
	}

	/// <summary>
	/// Real spherical harmonics, the basis of the project's PRT code (PRTTransportSimulator.SH):
	/// coefficient index l*(l+1)+m for band l, -l &lt;= m &lt;= l; Condon-Shortley phase in the
	/// Legendre polynomials; cos(m·phi) for m &gt; 0, sin(|m|·phi) for m &lt; 0, sqrt(2) on m != 0;
	/// direction (sin θ cos φ, sin θ sin φ, cos θ), i.e. θ measured from +Z.
	/// </summary>
	public sealed class SphericalHarmonics
	{
		public const int MaxOrder = 6;

		private SphericalHarmonics()
		{
		}

		// Fixed, well-spread directions (a Fibonacci spiral) and, per band, the least-squares
		// solver (AᵀA)⁻¹Aᵀ of the band's basis sampled at them. A band rotates into itself, so
		// fitting the rotated band function at these points gives its coefficients exactly.
		private const int cNumDirections = 64;
		private static readonly double[][] sDirections = MakeDirections();
		private static readonly double[][,] sBandSolvers = MakeBandSolvers();

		/// <summary>
		/// Rotates the SH function given by the first order*order coefficients of input by the
		/// rotation matrix (row vectors: a direction d turns into d * rotation), so that
		/// output(d * rotation) = input(d). Writes order*order values to output and returns it.
		/// Output and input may be the same array.
		/// </summary>
		public static float[] Rotate(float[] output, int order, Matrix rotation, float[] input)
		{
			if (order < 1 || order > MaxOrder)
				throw new ArgumentOutOfRangeException("order", "The order must be between 1 and " + MaxOrder + ".");
			int count = order * order;
			if (input == null || input.Length < count)
				throw new ArgumentException("The input holds fewer than order*order coefficients.", "input");
			if (output == null || output.Length < count)
				throw new ArgumentException("The output holds fewer than order*order coefficients.", "output");

			double[] source = new double[count];
			for (int i = 0; i < count; i++)
				source[i] = input[i];

			// The rotated function at d is the input at d * rotation⁻¹ = d * rotationᵀ.
			double[][] basisAtSource = new double[cNumDirections][];
			for (int k = 0; k < cNumDirections; k++)
			{
				double[] d = sDirections[k];
				double x = d[0] * rotation.M11 + d[1] * rotation.M12 + d[2] * rotation.M13;
				double y = d[0] * rotation.M21 + d[1] * rotation.M22 + d[2] * rotation.M23;
				double z = d[0] * rotation.M31 + d[1] * rotation.M32 + d[2] * rotation.M33;
				basisAtSource[k] = Evaluate(order, x, y, z);
			}

			double[] values = new double[cNumDirections];
			for (int l = 0; l < order; l++)
			{
				int first = l * l;
				int n = 2 * l + 1;
				for (int k = 0; k < cNumDirections; k++)
				{
					double sum = 0.0;
					for (int j = 0; j < n; j++)
						sum += source[first + j] * basisAtSource[k][first + j];
					values[k] = sum;
				}

				double[,] solver = sBandSolvers[l];
				for (int i = 0; i < n; i++)
				{
					double sum = 0.0;
					for (int k = 0; k < cNumDirections; k++)
						sum += solver[i, k] * values[k];
					output[first + i] = (float)sum;
				}
			}
			return output;
		}

		/// <summary>The order*order basis values at direction (x, y, z), normalized first.</summary>
		internal static double[] Evaluate(int order, double x, double y, double z)
		{
			double len = Math.Sqrt(x * x + y * y + z * z);
			double cosTheta = len > 0.0 ? z / len : 1.0;
			if (cosTheta > 1.0)
				cosTheta = 1.0;
			else if (cosTheta < -1.0)
				cosTheta = -1.0;
			double phi = Math.Atan2(y, x);

			double[] result = new double[order * order];
			for (int l = 0; l < order; l++)
			{
				for (int m = -l; m <= l; m++)
				{
					int am = Math.Abs(m);
					double v = K(l, am) * Legendre(l, am, cosTheta);
					if (m > 0)
						v *= Math.Sqrt(2.0) * Math.Cos(m * phi);
					else if (m < 0)
						v *= Math.Sqrt(2.0) * Math.Sin(am * phi);
					result[l * (l + 1) + m] = v;
				}
			}
			return result;
		}

		/// <summary>Associated Legendre polynomial P(l, m, x), Condon-Shortley phase included.</summary>
		private static double Legendre(int l, int m, double x)
		{
			double pmm = 1.0;
			if (m > 0)
			{
				double somx2 = Math.Sqrt((1.0 - x) * (1.0 + x));
				double fact = 1.0;
				for (int i = 1; i <= m; i++)
				{
					pmm *= -fact * somx2;
					fact += 2.0;
				}
			}
			if (l == m)
				return pmm;

			double pmmp1 = x * (2.0 * m + 1.0) * pmm;
			if (l == m + 1)
				return pmmp1;

			double pll = 0.0;
			for (int j = m + 2; j <= l; j++)
			{
				pll = ((2.0 * j - 1.0) * x * pmmp1 - (j + m - 1.0) * pmm) / (j - m);
				pmm = pmmp1;
				pmmp1 = pll;
			}
			return pll;
		}

		private static double K(int l, int m)
		{
			return Math.Sqrt((2.0 * l + 1.0) * Factorial(l - m) / (4.0 * Math.PI * Factorial(l + m)));
		}

		private static double Factorial(int n)
		{
			double f = 1.0;
			for (int i = 2; i <= n; i++)
				f *= i;
			return f;
		}

		private static double[][] MakeDirections()
		{
			double[][] dirs = new double[cNumDirections][];
			double golden = Math.PI * (3.0 - Math.Sqrt(5.0));
			for (int k = 0; k < cNumDirections; k++)
			{
				double z = 1.0 - (2.0 * k + 1.0) / cNumDirections;
				double r = Math.Sqrt(1.0 - z * z);
				dirs[k] = new double[] { r * Math.Cos(golden * k), r * Math.Sin(golden * k), z };
			}
			return dirs;
		}

		private static double[][,] MakeBandSolvers()
		{
			double[][] basis = new double[cNumDirections][];
			for (int k = 0; k < cNumDirections; k++)
				basis[k] = Evaluate(MaxOrder, sDirections[k][0], sDirections[k][1], sDirections[k][2]);

			double[][,] solvers = new double[MaxOrder][,];
			for (int l = 0; l < MaxOrder; l++)
			{
				int first = l * l;
				int n = 2 * l + 1;

				// Normal equations AᵀA, inverted by Gauss-Jordan (symmetric positive definite).
				double[,] ata = new double[n, 2 * n];
				for (int i = 0; i < n; i++)
				{
					for (int j = 0; j < n; j++)
					{
						double sum = 0.0;
						for (int k = 0; k < cNumDirections; k++)
							sum += basis[k][first + i] * basis[k][first + j];
						ata[i, j] = sum;
					}
					ata[i, n + i] = 1.0;
				}
				for (int col = 0; col < n; col++)
				{
					double p = ata[col, col];
					for (int j = 0; j < 2 * n; j++)
						ata[col, j] /= p;
					for (int row = 0; row < n; row++)
					{
						if (row == col)
							continue;
						double f = ata[row, col];
						for (int j = 0; j < 2 * n; j++)
							ata[row, j] -= f * ata[col, j];
					}
				}

				double[,] solver = new double[n, cNumDirections];
				for (int i = 0; i < n; i++)
				{
					for (int k = 0; k < cNumDirections; k++)
					{
						double sum = 0.0;
						for (int j = 0; j < n; j++)
							sum += ata[i, n + j] * basis[k][first + j];
						solver[i, k] = sum;
					}
				}
				solvers[l] = solver;
			}
			return solvers;
		}
	}
}
