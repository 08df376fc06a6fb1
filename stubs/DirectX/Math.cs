// Stand-in for Managed DirectX 9, math part of namespace Microsoft.DirectX (Vector2, Vector3,
// Vector4, Matrix, Plane), written from the callers in this project. Only the members they call.
// D3D conventions: row vectors (v * M), left-handed coordinates. Real arithmetic, nothing drawn.
// GraphicsStream, also in this namespace, lives with the Direct3D stand-in.
using System;

namespace Microsoft.DirectX
{
	/// <summary>Two-component vector.</summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>Three-component vector; points and directions.</summary>
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
		public float LengthSq() { return X * X + Y * Y + Z * Z; }

		public void Normalize()
		{
			float len = Length();
			if (len > 0.0f)
			{
				X /= len;
				Y /= len;
				Z /= len;
			}
		}

		public static Vector3 Normalize(Vector3 v)
		{
			v.Normalize();
			return v;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 Minimize(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
		}

		public static Vector3 Maximize(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
		}

		/// <summary>Catmull-Rom spline through p2 (s = 0) and p3 (s = 1); p1 and p4 shape it.</summary>
		public static Vector3 CatmullRom(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float s)
		{
			float s2 = s * s;
			float s3 = s2 * s;
			return 0.5f * (2.0f * p2 + (p3 - p1) * s + (2.0f * p1 - 5.0f * p2 + 4.0f * p3 - p4) * s2
				+ (3.0f * p2 - p1 - 3.0f * p3 + p4) * s3);
		}

		/// <summary>(X, Y, Z, 1) * m, with w kept.</summary>
		public static Vector4 Transform(Vector3 v, Matrix m)
		{
			return new Vector4(
				v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43,
				v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44);
		}

		/// <summary>(X, Y, Z, 1) * m, divided by w.</summary>
		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			Vector4 r = Transform(v, m);
			float invW = (r.W != 0.0f) ? 1.0f / r.W : 1.0f;
			return new Vector3(r.X * invW, r.Y * invW, r.Z * invW);
		}

		/// <summary>(X, Y, Z, 0) * m: a direction, so the translation is left out.</summary>
		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			return new Vector3(
				v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
		public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public override string ToString() { return "X: " + X + " Y: " + Y + " Z: " + Z; }
	}

	/// <summary>Four-component vector; homogeneous points, shader constants.</summary>
	public struct Vector4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }

		public void Normalize()
		{
			float len = Length();
			if (len > 0.0f)
			{
				X /= len;
				Y /= len;
				Z /= len;
				W /= len;
			}
		}

		public static Vector4 operator -(Vector4 a) { return new Vector4(-a.X, -a.Y, -a.Z, -a.W); }
	}

	/// <summary>
	/// 4x4 matrix, row-major, applied to row vectors (v * M): the translation sits in M41..M43 and
	/// A * B applies A first. A new Matrix() is all zeros; Matrix.Identity is the identity.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1.0f;
				return m;
			}
		}

		private float this[int row, int col]
		{
			get
			{
				switch (row * 4 + col)
				{
					case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
					case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
					case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
					case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
				}
			}
			set
			{
				switch (row * 4 + col)
				{
					case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
					case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
					case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
					case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
				}
			}
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r = new Matrix();
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
				}
			}
			return r;
		}

		/// <summary>this = this * m.</summary>
		public void Multiply(Matrix m) { this = Multiply(this, m); }

		/// <summary>Gauss-Jordan elimination with partial pivoting, in double precision.</summary>
		private static bool TryInvert(Matrix m, out Matrix result, out double determinant)
		{
			double[,] a = new double[4, 8];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					a[i, j] = m[i, j];
				}
				a[i, 4 + i] = 1.0;
			}
			determinant = 1.0;
			result = new Matrix();
			for (int col = 0; col < 4; col++)
			{
				int pivot = col;
				for (int row = col + 1; row < 4; row++)
				{
					if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
						pivot = row;
				}
				if (a[pivot, col] == 0.0)
				{
					determinant = 0.0;
					return false;
				}
				if (pivot != col)
				{
					determinant = -determinant;
					for (int j = 0; j < 8; j++)
					{
						double t = a[col, j];
						a[col, j] = a[pivot, j];
						a[pivot, j] = t;
					}
				}
				double p = a[col, col];
				determinant *= p;
				for (int j = 0; j < 8; j++)
					a[col, j] /= p;
				for (int row = 0; row < 4; row++)
				{
					if (row == col || a[row, col] == 0.0)
						continue;
					double f = a[row, col];
					for (int j = 0; j < 8; j++)
						a[row, j] -= f * a[col, j];
				}
			}
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					result[i, j] = (float)a[i, 4 + j];
				}
			}
			return true;
		}

		/// <summary>The inverse; throws ArgumentException for a singular matrix.</summary>
		public static Matrix Invert(Matrix m)
		{
			Matrix r;
			double det;
			if (!TryInvert(m, out r, out det))
				throw new ArgumentException("The matrix is singular and has no inverse.");
			return r;
		}

		/// <summary>this = the inverse of this.</summary>
		public void Invert() { this = Invert(this); }

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x;
			m.M42 = y;
			m.M43 = z;
			return m;
		}

		public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = new Matrix();
			m.M11 = x;
			m.M22 = y;
			m.M33 = z;
			m.M44 = 1.0f;
			return m;
		}

		public static Matrix Scaling(Vector3 v) { return Scaling(v.X, v.Y, v.Z); }

		/// <summary>Rotation about X; positive angles turn +Y toward +Z.</summary>
		public static Matrix RotationX(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M22 = c;
			m.M23 = s;
			m.M32 = -s;
			m.M33 = c;
			return m;
		}

		/// <summary>Rotation about Y; positive angles turn +Z toward +X.</summary>
		public static Matrix RotationY(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M11 = c;
			m.M13 = -s;
			m.M31 = s;
			m.M33 = c;
			return m;
		}

		/// <summary>Rotation about Z; positive angles turn +X toward +Y.</summary>
		public static Matrix RotationZ(float angle)
		{
			float c = (float)Math.Cos(angle);
			float s = (float)Math.Sin(angle);
			Matrix m = Identity;
			m.M11 = c;
			m.M12 = s;
			m.M21 = -s;
			m.M22 = c;
			return m;
		}

		/// <summary>Roll about Z first, then pitch about X, then yaw about Y.</summary>
		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
		}

		/// <summary>Left-handed view matrix: the eye at the origin looking down +Z, up along +Y.</summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			Vector3 z = Vector3.Normalize(at - eye);
			Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
			m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
			m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye);
			m.M42 = -Vector3.Dot(y, eye);
			m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		/// <summary>Left-handed perspective projection; depth 0 at zn, 1 at zf, w = view z.</summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = (float)(1.0 / Math.Tan(fieldOfViewY * 0.5));
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfarPlane / (zfarPlane - znearPlane);
			m.M34 = 1.0f;
			m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
			return m;
		}

		/// <summary>Left-handed orthographic projection: the box maps to x, y in [-1, 1], depth in [0, 1].</summary>
		public static Matrix OrthoOffCenterLH(float left, float right, float bottom, float top, float znearPlane, float zfarPlane)
		{
			Matrix m = Identity;
			m.M11 = 2.0f / (right - left);
			m.M22 = 2.0f / (top - bottom);
			m.M33 = 1.0f / (zfarPlane - znearPlane);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = znearPlane / (znearPlane - zfarPlane);
			return m;
		}

		/// <summary>this = the mirror across the plane (normalized first).</summary>
		public void Reflect(Plane plane)
		{
			Plane p = Plane.Normalize(plane);
			Matrix m = Identity;
			m.M11 = 1 - 2 * p.A * p.A; m.M12 = -2 * p.A * p.B; m.M13 = -2 * p.A * p.C;
			m.M21 = -2 * p.B * p.A; m.M22 = 1 - 2 * p.B * p.B; m.M23 = -2 * p.B * p.C;
			m.M31 = -2 * p.C * p.A; m.M32 = -2 * p.C * p.B; m.M33 = 1 - 2 * p.C * p.C;
			m.M41 = -2 * p.D * p.A; m.M42 = -2 * p.D * p.B; m.M43 = -2 * p.D * p.C;
			this = m;
		}

		public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }
	}

	/// <summary>Plane A·x + B·y + C·z + D = 0; (A, B, C) is its normal.</summary>
	public struct Plane
	{
		public float A;
		public float B;
		public float C;
		public float D;

		public Plane(float a, float b, float c, float d)
		{
			A = a;
			B = b;
			C = c;
			D = d;
		}

		/// <summary>Scales A, B, C, D so that the normal has length 1.</summary>
		public void Normalize()
		{
			float len = (float)Math.Sqrt(A * A + B * B + C * C);
			if (len > 0.0f)
			{
				A /= len;
				B /= len;
				C /= len;
				D /= len;
			}
		}

		public static Plane Normalize(Plane p)
		{
			p.Normalize();
			return p;
		}
	}
}
