/*
 * Holds one mesh for the transfer simulation. It keeps its own copy of the vertices and indices,
 * split into sub-objects that each carry an axis-aligned box built from their own vertices, plus
 * one box around all of them. IntersectsWithRay uses the two box levels to skip sub-objects before
 * it tests their triangles. The coefficient file named at construction caches results:
 * WriteCoefficientsToFile stores each vertex's coefficients and ReadCoefficientsFromFile loads
 * them back by position, so both depend on the vertex order staying the same.
 */
using System;
using System.IO;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace DaltaVia.PRT
{
	public class PRTObject
	{
		private PRTSimulatorVertex[] mVertices;
		private int[] mIndices;
		private PRTSubObject[] mSubObjects;
		private string mFileName;
		private int mNumSubObjects;
		/// <summary>
		/// Box around all sub-object boxes, checked first so that a ray missing it skips every
		/// triangle.
		/// </summary>
		private Helpers.AABB mFullBoundingBox;
		
		private bool mCastsShadow;
		private bool mReceivesShadow;

		/// <summary>
		/// Starts as identity; the simulator bakes it into the vertex positions and normals when
		/// the object is added.
		/// </summary>
		private Matrix mTransformMatrix;

		/// <summary>
		/// Returns the internal array itself, so writing to its elements changes this object's
		/// vertices; the simulator does this for transforms and coefficients.
		/// </summary>
		public PRTSimulatorVertex[] Vertices { get{ return mVertices; } }
		public bool IsShadowCaster { get { return mCastsShadow; } }
		public bool IsShadowReceiver { get { return mReceivesShadow; } }
		public Matrix TransformMatrix { get { return mTransformMatrix; } set { mTransformMatrix = value; } }
		
		public struct PRTSubObject
		{
			public int NumIndices;
			public int[] Indices;
			public Helpers.AABB BoundingBox;
		}

		/// <summary>
		/// Copies the arrays with Clone, then builds each sub-object's box from the vertices its
		/// indices reference and the full box from those boxes. Every index must lie inside
		/// vertices, or the box loop throws.
		/// </summary>
		public PRTObject( string fileName, PRTSimulatorVertex[] vertices, int[] indices, PRTSubObject[] subObjects, bool castsShadow, bool receivesShadow )
		{
			int i, j;
			
			mFileName = fileName;
			mTransformMatrix = Matrix.Identity;
			mCastsShadow = castsShadow;
			mReceivesShadow = receivesShadow;
			
			mVertices = (PRTSimulatorVertex[]) vertices.Clone();
			mIndices = (int[]) indices.Clone();
			
			mNumSubObjects = subObjects.Length;
			mSubObjects = new PRTSubObject[mNumSubObjects];
			
			mFullBoundingBox = new Helpers.AABB();

			for ( i=0; i<mNumSubObjects; i++ )
			{
				mSubObjects[i].Indices = (int[]) subObjects[i].Indices.Clone();
				mSubObjects[i].NumIndices = mSubObjects[i].Indices.Length;
				mSubObjects[i].BoundingBox = new Helpers.AABB();

				// A sub-object with no indices keeps the box that new Helpers.AABB() gives it.
				if ( mSubObjects[i].NumIndices > 0 )
				{
					// Seeding Min and Max with the first vertex lets the loop start at 1; points
					// (0,2,0) then (1,-1,3) give Min (0,-1,0) and Max (1,2,3).
					mSubObjects[i].BoundingBox.Min = mSubObjects[i].BoundingBox.Max = mVertices[ mSubObjects[i].Indices[0] ].Position;

					for ( j=1; j<mSubObjects[i].NumIndices; j++ )
					{
						Vector3 p = mVertices[ mSubObjects[i].Indices[j] ].Position;
						if ( p.X < mSubObjects[i].BoundingBox.Min.X ) mSubObjects[i].BoundingBox.Min.X = p.X;
						if ( p.Y < mSubObjects[i].BoundingBox.Min.Y ) mSubObjects[i].BoundingBox.Min.Y = p.Y;
						if ( p.Z < mSubObjects[i].BoundingBox.Min.Z ) mSubObjects[i].BoundingBox.Min.Z = p.Z;

						if ( p.X > mSubObjects[i].BoundingBox.Max.X ) mSubObjects[i].BoundingBox.Max.X = p.X;
						if ( p.Y > mSubObjects[i].BoundingBox.Max.Y ) mSubObjects[i].BoundingBox.Max.Y = p.Y;
						if ( p.Z > mSubObjects[i].BoundingBox.Max.Z ) mSubObjects[i].BoundingBox.Max.Z = p.Z;
					}
				}
			}

			if ( mNumSubObjects > 0 )
			{
				mFullBoundingBox.Min = mSubObjects[0].BoundingBox.Min;
				mFullBoundingBox.Max = mSubObjects[0].BoundingBox.Max;

				for ( i=0; i<mNumSubObjects; i++ )
				{
					if ( mSubObjects[i].BoundingBox.Min.X < mFullBoundingBox.Min.X ) 
						mFullBoundingBox.Min.X = mSubObjects[i].BoundingBox.Min.X;
					if ( mSubObjects[i].BoundingBox.Min.Y < mFullBoundingBox.Min.Y ) 
						mFullBoundingBox.Min.Y = mSubObjects[i].BoundingBox.Min.Y;
					if ( mSubObjects[i].BoundingBox.Min.Z < mFullBoundingBox.Min.Z ) 
						mFullBoundingBox.Min.Z = mSubObjects[i].BoundingBox.Min.Z;

					if ( mSubObjects[i].BoundingBox.Max.X > mFullBoundingBox.Max.X ) 
						mFullBoundingBox.Max.X = mSubObjects[i].BoundingBox.Max.X;
					if ( mSubObjects[i].BoundingBox.Max.Y > mFullBoundingBox.Max.Y ) 
						mFullBoundingBox.Max.Y = mSubObjects[i].BoundingBox.Max.Y;
					if ( mSubObjects[i].BoundingBox.Max.Z > mFullBoundingBox.Max.Z ) 
						mFullBoundingBox.Max.Z = mSubObjects[i].BoundingBox.Max.Z;
				}
			}
		}

		/// <summary>
		/// Answers only whether the ray hits any triangle, not where: the first hit returns true
		/// and its details are discarded. Indices are read in threes, so each sub-object's index
		/// count must be a multiple of three.
		/// </summary>
		public bool IntersectsWithRay( Vector3 rayPosition, Vector3 rayDirection )
		{
			if ( ! Geometry.BoxBoundProbe( mFullBoundingBox.Min, mFullBoundingBox.Max, rayPosition, rayDirection ) )
				return false;
			
			IntersectInformation hit;

			for ( int subObjectNum = 0; subObjectNum<mNumSubObjects; subObjectNum++ )
			{
				int i;
				PRTSubObject subObject = mSubObjects[subObjectNum];
				
				if ( Geometry.BoxBoundProbe( subObject.BoundingBox.Min, subObject.BoundingBox.Max, rayPosition, rayDirection ) )
				{
					for ( i=0; i<subObject.NumIndices; i+=3 )
					{
						Vector3 p0 = mVertices[ subObject.Indices[i] ].Position;
						Vector3 p1 = mVertices[ subObject.Indices[i+1] ].Position;
						Vector3 p2 = mVertices[ subObject.Indices[i+2] ].Position;

						if ( Geometry.IntersectTri( p0, p1, p2, rayPosition, rayDirection, out hit ) )
							return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Writes an Int32 vertex count, then for each vertex an Int32 coefficient count followed
		/// by that many Single values, which is the layout ReadCoefficientsFromFile expects. An
		/// existing file is replaced. I/O errors propagate rather than giving false, so any return
		/// is true.
		/// </summary>
		public bool WriteCoefficientsToFile()
		{
			System.Console.Write( "writing file {0}... ", mFileName );

			FileStream fileStream;
			BinaryWriter writer;

			fileStream = new FileStream( mFileName, FileMode.Create, FileAccess.Write );
			writer = new BinaryWriter( fileStream );

			try
			{
				writer.Write( mVertices.Length );

				for ( int i=0; i<mVertices.Length; i++ )
				{
					writer.Write( mVertices[i].Coefficients.Length );
					for ( int j=0; j<mVertices[i].Coefficients.Length; j++ )
						writer.Write( mVertices[i].Coefficients[j] );
				}
			}
			finally
			{
				writer.Close();
				fileStream.Close();
			}

			System.Console.WriteLine( "success!" );

			return true;
		}

		/// <summary>
		/// Returns false when the file is missing, its vertex count differs from this object's,
		/// any vertex has a count other than numCoefficients, or the file ends early.
		/// </summary>
		public bool ReadCoefficientsFromFile( int numCoefficients )
		{
			if ( ! File.Exists( mFileName ) )
				return false;

			System.Console.Write( "reading file {0}... ", mFileName );

			FileStream fileStream;
			BinaryReader reader;

			fileStream = new FileStream( mFileName, FileMode.Open, FileAccess.Read );
			reader = new BinaryReader( fileStream );

			bool success = true;

			try
			{
				int numVertices = reader.ReadInt32();
				if ( numVertices != mVertices.Length )
					success = false;
				else
				{
					for ( int i=0; i<mVertices.Length; i++ )
					{
						// When false is returned after a mismatch, the vertices before it already
						// hold the file's values.
						int numVertexValues = reader.ReadInt32();
						if ( numVertexValues != numCoefficients )
						{
							success = false;
							break;
						}
						mVertices[i].Coefficients = new float[numVertexValues];
						for ( int j=0; j<mVertices[i].Coefficients.Length; j++ )
							mVertices[i].Coefficients[j] = reader.ReadSingle();
					}
				}
			}
			catch ( EndOfStreamException )
			{
				// A file that ends early is refused like one of another size.
				success = false;
			}
			finally
			{
				reader.Close();
				fileStream.Close();
			}
			
			if ( success )
				System.Console.WriteLine( "success!" );
			else
				System.Console.WriteLine( "failure!" );
				
			return success;
		}
	}
}
