/*
 * Computes diffuse precomputed radiance transfer with spherical harmonics. The constructor draws a
 * fixed set of stratified sphere directions and evaluates every SH basis function at each one.
 * AddPRTObject moves each mesh into world space and keeps it. CalculateDiffuseTransfer then sums,
 * for each vertex, the cosine-weighted and shadow-tested sample directions against those basis
 * values, and uses the objects' files as a cache. CreateSHLight projects a light onto the same
 * basis and measures vertex brightness, so it needs the transfer coefficients first.
 */
using System;
using System.Collections;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace DaltaVia.PRT
{
	/// <summary>
	/// A sample direction on the unit sphere with its spherical angles (theta from the Z axis) and
	/// the values of the SH basis functions there, indexed l*(l+1)+m.
	/// </summary>
	public struct SHSample
	{
		public double Theta;
		public double Phi;
		public Vector3 Direction;
		public float[] Coefficients;
	}

	public partial class PRTTransportSimulator
	{
		private int mNumBands;
		private int mNumCoefficients;
		private int mNumSamples;
		private int mSqrtNumSamples;
		private float mEpsilon;
		
		/// <summary>
		/// Built only in the constructor; setting sqrtNumSamples or numBands later changes the
		/// counts but not this array.
		/// </summary>
		private SHSample[] mSamples;
		/// <summary>
		/// Every shadow test checks all objects here, including the one being lit.
		/// </summary>
		private ArrayList mObjects = new ArrayList();

		public static int DefaultSqrtNumSamples { get { return 50; } }
		public static int DefaultNumBands { get { return 6; } }
		public static float DefaultEpsilon { get { return 0.01f; } }

		/// <summary>
		/// Rounds down to a supported count: 6 or more gives 6, 4 or 5 gives 4, and anything lower,
		/// zero and negatives included, gives 2.
		/// </summary>
		public static int CheckNumBands( int numBands )
		{
			if ( numBands >= 6 ) return 6;
			if ( numBands >= 4 ) return 4;

			return 2;
		}
		
		public int numBands
		{
			get
			{
				return mNumBands;
			}
			set
			{
				mNumBands = PRTTransportSimulator.CheckNumBands( value );
				// Band l has 2l+1 functions, so n bands give n*n coefficients: 6 bands give 36.
				mNumCoefficients = mNumBands * mNumBands;
			}
		}

		public int sqrtNumSamples
		{
			get
			{
				return mSqrtNumSamples;
			}
			set
			{
				mSqrtNumSamples = value;
				mNumSamples = mSqrtNumSamples * mSqrtNumSamples;
			}
		}

		public float epsilon
		{
			get
			{
				return mEpsilon;
			}
			set
			{
				mEpsilon = value;
			}
		}

		public PRTTransportSimulator( int sqrtNumSamples, int numBands, float epsilon )
		{
			// Both counts must be set before GenerateSamples, which sizes its arrays from them.
			this.sqrtNumSamples = sqrtNumSamples;
			this.numBands = numBands;
			this.epsilon = epsilon;

			GenerateSamples();
		}

		/// <summary>
		/// Bakes TransformMatrix into the vertices in place without resetting it, so adding the
		/// same object twice applies the transform twice. The W from Vector3.Transform is dropped,
		/// and normals are renormalized in case the matrix scales them.
		/// </summary>
		public void AddPRTObject( PRTObject prtObject )
		{
			for ( int i=0; i<prtObject.Vertices.Length; i++ )
			{
				Vector4 transformedPosition = Vector3.Transform( prtObject.Vertices[i].Position, prtObject.TransformMatrix );
				Vector3 transformedNormal = Vector3.TransformNormal( prtObject.Vertices[i].Normal, prtObject.TransformMatrix );
				prtObject.Vertices[i].Position.X = transformedPosition.X;
				prtObject.Vertices[i].Position.Y = transformedPosition.Y;
				prtObject.Vertices[i].Position.Z = transformedPosition.Z;
				prtObject.Vertices[i].Normal.X = transformedNormal.X;
				prtObject.Vertices[i].Normal.Y = transformedNormal.Y;
				prtObject.Vertices[i].Normal.Z = transformedNormal.Z;
				prtObject.Vertices[i].Normal.Normalize();
			}

			mObjects.Add( prtObject );
		}

		public void AddPRTObject( PRTObject[] prtObjects )
		{
			for ( int i=0; i<prtObjects.Length; i++ )
				AddPRTObject( prtObjects[i] );
		}

		/// <summary>
		/// Stratified samples: one jittered point in each cell of the sqrtNumSamples grid over the
		/// unit square, mapped to a uniform distribution on the sphere.
		/// </summary>
		private void GenerateSamples()
		{
			Random random = new Random();
			mSamples = new SHSample[mNumSamples];

			for ( int a=0; a<mSqrtNumSamples; a++ )
			{
				for ( int b=0; b<mSqrtNumSamples; b++ )
				{
					int i = a * mSqrtNumSamples + b;
					double x = ( a + random.NextDouble() ) / mSqrtNumSamples;
					double y = ( b + random.NextDouble() ) / mSqrtNumSamples;

					// This gives cos(theta) = 1 - 2x, uniform on [-1, 1], so every sample covers
					// equal area; x = 0.5 gives theta = pi/2.
					mSamples[i].Theta = 2.0 * Math.Acos( Math.Sqrt( 1.0 - x ) );
					mSamples[i].Phi = 2.0 * Math.PI * y;
					mSamples[i].Direction = new Vector3( (float) ( Math.Sin( mSamples[i].Theta ) * Math.Cos( mSamples[i].Phi ) ),
						(float) ( Math.Sin( mSamples[i].Theta ) * Math.Sin( mSamples[i].Phi ) ), (float) Math.Cos( mSamples[i].Theta ) );

					mSamples[i].Coefficients = new float[mNumCoefficients];
					for ( int l=0; l<mNumBands; l++ )
						for ( int m=-l; m<=l; m++ )
							mSamples[i].Coefficients[ l*(l+1)+m ] = SH( l, m, mSamples[i].Theta, mSamples[i].Phi );
				}
			}
		}

		/// <summary>
		/// Gives every vertex of every added object its diffuse transfer coefficients: read from the
		/// object's file when it matches, else the cosine-weighted visibility projected onto the SH
		/// basis (rays of shadow receivers start epsilon along the normal), then written to the file.
		/// </summary>
		public void CalculateDiffuseTransfer()
		{
			// Each sample stands for an equal share of the sphere's 4*pi area; 2500 samples give
			// about 0.00503.
			float weight = 4.0f * (float) Math.PI / mNumSamples;

			foreach ( PRTObject prtObject in mObjects )
			{
				if ( prtObject.ReadCoefficientsFromFile( mNumCoefficients ) )
					continue;

				PRTSimulatorVertex[] vertices = prtObject.Vertices;
				System.Console.WriteLine( "simulating transfer for {0} vertices...", vertices.Length );

				for ( int i=0; i<vertices.Length; i++ )
				{
					float[] coefficients = new float[mNumCoefficients];
					// The offset keeps the ray from hitting the triangles the vertex itself lies
					// on.
					Vector3 rayStart = vertices[i].Position + vertices[i].Normal * mEpsilon;

					for ( int j=0; j<mNumSamples; j++ )
					{
						float cosine = Vector3.Dot( vertices[i].Normal, mSamples[j].Direction );

						// Directions below the surface add nothing; non-receivers skip the ray
						// test and get unshadowed transfer.
						if ( cosine > 0 && ( ! prtObject.IsShadowReceiver || ! IsSelfShadowing( rayStart, mSamples[j].Direction ) ) )
						{
							for ( int k=0; k<mNumCoefficients; k++ )
								coefficients[k] += cosine * mSamples[j].Coefficients[k];
						}
					}

					for ( int k=0; k<mNumCoefficients; k++ )
						coefficients[k] *= weight;

					vertices[i].Coefficients = coefficients;
				}

				prtObject.WriteCoefficientsToFile();
			}
		}

		/// <summary>
		/// Projects the light's LightFunc (lobed about the Z axis) onto the SH basis. ShadowBrightness
		/// is the darkest vertex's brightness compared to the brightest one's; with normalize the
		/// ScaleFactor brings the brightest vertex to the given scaleFactor. Call it after
		/// CalculateDiffuseTransfer.
		/// </summary>
		public SHLight CreateSHLight( float maxTheta, ColorValue lightColor, float scaleFactor, float scaleStep,
			float rotationStep, float lightFuncInRadius, float lightFuncOutRadius, bool normalize )
		{
			SHLight light = new SHLight( mNumBands, maxTheta, lightColor, scaleFactor, scaleStep, rotationStep,
				lightFuncInRadius, lightFuncOutRadius );
			float weight = 4.0f * (float) Math.PI / mNumSamples;

			for ( int i=0; i<mNumSamples; i++ )
			{
				float value = light.LightFunc( (float) mSamples[i].Theta ) * weight;
				for ( int k=0; k<mNumCoefficients; k++ )
					light.Coefficients[k] += value * mSamples[i].Coefficients[k];
			}

			float minBrightness = float.MaxValue;
			float maxBrightness = 0;
			foreach ( PRTObject prtObject in mObjects )
			{
				for ( int i=0; i<prtObject.Vertices.Length; i++ )
				{
					float brightness = CalcTestVertexBrightness( light, prtObject.Vertices[i] );
					minBrightness = Math.Min( minBrightness, brightness );
					maxBrightness = Math.Max( maxBrightness, brightness );
				}
			}

			if ( maxBrightness > 0 )
			{
				if ( normalize )
					light.ScaleFactor = scaleFactor / maxBrightness;
				// A negative minimum is clamped to 0. With min 0.2 and max 0.8, ShadowBrightness
				// is 0.25; with normalize and scaleFactor 1, ScaleFactor is 1.25.
				light.ShadowBrightness = Math.Max( minBrightness, 0 ) / maxBrightness;
			}
			light.ShadowColor = ColorOperator.Scale( light.LightColor, light.ShadowBrightness );

			return light;
		}

		/// <summary>
		/// The dot product of the light and vertex coefficients; vertex.Coefficients needs at least
		/// mNumCoefficients entries.
		/// </summary>
		private float CalcTestVertexBrightness( SHLight light, PRTSimulatorVertex vertex )
		{
			float total = 0;
			for ( int i=0; i<mNumCoefficients; i++ )
			{
				total += light.Coefficients[i] * vertex.Coefficients[i];
			}

			return total;
		}


		/// <summary>
		/// True as soon as any shadow caster is hit anywhere along the ray; distance is ignored.
		/// </summary>
		private bool IsSelfShadowing( Vector3 vertexCoords, Vector3 rayCartesianCoords )
		{
			IEnumerator e = mObjects.GetEnumerator();

			while ( e.MoveNext() )
			{
				PRTObject prtObject = (PRTObject) e.Current;

				if ( prtObject.IsShadowCaster && prtObject.IntersectsWithRay( vertexCoords, rayCartesianCoords ) )
					return true;
			}

			return false;
		}

		/// <summary>
		/// Associated Legendre P_l^m(x) by upward recurrence: it builds P_m^m with sign (-1)^m,
		/// steps to P_(m+1)^m, then raises l. It needs 0 &lt;= m &lt;= l and x in [-1, 1]; P(1,1,x)
		/// is -sqrt(1-x^2).
		/// </summary>
		private double P( int l, int m, double x )
		{
			double pmm = 1.0;

			if( m > 0 )
			{
				double somx2 = Math.Sqrt( (1.0-x) * (1.0+x) );
				double fact = 1.0;

				for( int i=1; i<=m; i++ )
				{
					pmm *= (-fact) * somx2;
					fact += 2.0;
				}
			}
			
			if( l == m )
				return pmm;

			double pmmp1 = x * (2.0 * m + 1.0) * pmm;

			if( l == m+1 )
				return pmmp1;

			double pll = 0.0;

			for( int j=m+2; j<=l; j++ )
			{
				pll = ( (2.0*j-1.0)*x*pmmp1-(j+m-1.0)*pmm ) / (j-m);
				pmm = pmmp1;
				pmmp1 = pll;
			}
			
			return pll;
		}

		/// <summary>
		/// Normalization constant; it needs 0 &lt;= m &lt;= l. K(0,0) = sqrt(1/(4*pi)), about
		/// 0.2821.
		/// </summary>
		private double K( int l, int m )
		{
			double temp = ((2.0*l+1.0) * Helpers.MathHelper.Factorial(l-m)) / (4.0*Math.PI * Helpers.MathHelper.Factorial(l+m));

			return Math.Sqrt(temp);
		}

		/// <summary>
		/// Real basis: positive m uses cos(m*phi) and negative m uses sin(|m|*phi) with the |m|
		/// terms, both scaled by sqrt(2).
		/// </summary>
		private float SH( int l, int m, double theta, double phi )
		{
			const double sqrt2 = 1.4142135623730950488016887242097;

			if( m == 0 )
				return (float) (K(l,0) * P(l,m,Math.Cos(theta)));
			else if( m > 0 )
				return (float) (sqrt2 * K(l,m) * Math.Cos(m*phi) * P(l,m,Math.Cos(theta)));
			else
				return (float) (sqrt2 * K(l,-m) * Math.Sin(-m*phi) * P(l,-m,Math.Cos(theta)));
		}

	}
}
