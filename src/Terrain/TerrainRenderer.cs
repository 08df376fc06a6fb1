/*
 * Builds and draws a height-map terrain in Direct3D, either lit by a simple directional-light
 * effect or by per-vertex PRT coefficients, and adds mirrored reflection and shadow-map passes.
 * The constructor reads the parameters and height map and builds index lists for the rendering
 * tiles and for the full PRT simulation mesh, which is the grid plus extra border triangles. It
 * then hands that mesh to a PRTObject. Device creation uploads the tile vertex and index buffers,
 * loads the textures and compiles both effects. BuildRenderablePRTObject later copies per-vertex
 * coefficients into each tile and uploads them as a second vertex stream. Each frame, Update marks
 * tiles visible against a frustum and sets the shadow intensity, and the render methods set effect
 * parameters and draw every chosen tile with the one shared index buffer.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Matrix = Microsoft.DirectX.Matrix;

using DaltaVia.PRT;
using DaltaVia.Helpers;
using DaltaVia.Managers;
using DaltaVia.Game;

namespace DaltaVia.Terrain
{
	public partial class TerrainRenderer : DeviceUser, IPRTRenderer, IPRTReflectionRenderer, IPRTShadowMapReceiverRenderer
	{
		#region structs

		/// <summary>
		/// This struct represents a vertex, including the position, normal and texture coordinates of a vertex.
		/// </summary>
		public struct StdVertex
		{
			/// <summary>
			/// Field order fixes the memory layout that VertexElements and SizeInBytes describe: 12
			/// bytes of position, 12 of normal, then 8 of texture coordinate.
			/// </summary>
			public Vector3 Position;
			public Vector3 Normal;
			public Vector2 TexCoord;

			/// <summary>
			/// Gets an array of <see cref="VertexElement"/>s that describe the layout of the vertex.
			/// </summary>
			public static VertexElement[] VertexElements
			{
				get
				{
					// Offsets are in bytes and must follow the field order: position at 0, normal
					// at 3 * 4 = 12, texture coordinate at 12 + 12 = 24, all read from stream 0.
					short floatSize = sizeof(float);
					short offsetAfterPosition = (short)(3 * floatSize);
					short offsetAfterNormal = (short)(offsetAfterPosition + 3 * floatSize);

					return new VertexElement[]
							   {
								   new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default,
													 DeclarationUsage.Position, 0),
								   new VertexElement(0, offsetAfterPosition, DeclarationType.Float3,
													 DeclarationMethod.Default, DeclarationUsage.Normal, 0),
								   new VertexElement(0, offsetAfterNormal, DeclarationType.Float2,
													 DeclarationMethod.Default, DeclarationUsage.TextureCoordinate,
													 0),
								   VertexElement.VertexDeclarationEnd
							   };
				}
			}
			
			/// <summary>
			/// Sums the field sizes, 12 + 12 + 8 = 32 bytes, which agrees with the last offset 24
			/// plus the 8-byte texture coordinate.
			/// </summary>
			public unsafe static int SizeInBytes
			{
				get
				{
					int b = 0;
					b += sizeof(Vector3);
					b += sizeof(Vector3);
					b += sizeof(Vector2);
					
					return b;
				}
			}
			
			/// <summary>
			/// Fixed-function flags for the same layout; the tile buffers below are created with
			/// VertexFormats.None and drawn through a vertex declaration instead.
			/// </summary>
			public static VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture0;
		}

		/// <summary>
		/// Per-tile data: the standard and PRT vertex arrays with their device buffers, the box
		/// that Update tests against the frustum, and the IsVisible flag that the culled render
		/// paths read. Every tile is drawn with mTileIndexBuffer, so each tile numbers its vertices
		/// locally from 0.
		/// </summary>
		private struct TerrainTile
		{
			public PRTRenderVertexVSH[] TilePRTVertices;
			public VertexBuffer TilePRTVertexBuffer;
			public StdVertex[] TileStdVertices;
			public VertexBuffer TileStdVertexBuffer;
			public AABB TileBoundingBox;
			public bool IsVisible;
		}

		/// <summary>
		/// A blend range where diff is end - begin and transFactor is its reciprocal, so begin 100
		/// and end 150 give diff 50 and transFactor 0.02; the angle range keeps its factor over
		/// degrees divided by 90.
		/// </summary>
		private struct TextureTransition
		{
			public float begin;
			public float end;
			public float diff;
			public float transFactor;
		}
		#endregion
		
		#region private variables
		/// <summary>
		/// World transform folded into every matrix sent to the effects; the constructor sets it to
		/// identity.
		/// </summary>
		private Microsoft.DirectX.Matrix mMatWorld;
		/// <summary>
		/// Handed to SHLight.UpdateLight before the light's coefficients are read; the constructor
		/// sets it to identity.
		/// </summary>
		private Microsoft.DirectX.Matrix mMatInvWorldRot;
		
		private Device mDevice = null;

		/// <summary>
		/// Sizes of the full simulation mesh, derived from the height-map size in the constructor.
		/// </summary>
		private int mNumPRTIndices;
		private int mNumPRTVertices;
		private int mNumPRTFaces;
		private int mNumPRTSubObjects;

		/// <summary>
		/// Simulation mesh given to the PRTObject; the index lists use the first size*size vertices
		/// as the grid and the rest for the border triangles.
		/// </summary>
		private PRTSimulatorVertex[] mPRTSimulatorVertices;
		private int[] mPRTSimulatorIndices;
		/// <summary>
		/// One sub-object per square block of PRTSubObjectSize cells, plus a last one that holds
		/// only the border triangles.
		/// </summary>
		private PRTObject.PRTSubObject[] mPRTSubObjects;
		// PRT terrain render 'object'
		private PRTObject mPRTTerrainObject;
		
		/// <summary>
		/// Spherical-harmonic band count; LoadEffects compiles the PRT effect with its square as
		/// NumCoefficients, so it must be set before the device is created.
		/// </summary>
		private int mSHNumBands;

		/// <summary>
		/// Per-tile counts shared by every tile, since all tiles have the same TileSize.
		/// </summary>
		private int mNumTileVertices;
		private int mNumTileIndices;
		private int mNumTileFaces;
		private int[] mTileIndices;
		private IndexBuffer mTileIndexBuffer;

		/// <summary>
		/// Byte stride of one vertex in the PRT stream, taken from the first tile's first vertex in
		/// CreatePRTBuffers.
		/// </summary>
		private int mTilePRTVertexSize;
		private TerrainTile[] mTerrainTiles;

		/// <summary>
		/// Water plane height; LoadEffects reads it once for the clip plane, and the reflection
		/// passes read it on every call.
		/// </summary>
		private float mWaterHeight;

		private Texture mHeightTexture1 = null;
		private Texture mHeightTexture2 = null;
		private Texture mSteepTexture = null;
		private TextureTransition mHeightTransition1;
		private TextureTransition mSteepTransition1;
		private TextureTransition mSteepTransition2;
		private TextureTransition mSteepAngleTransition;

		/// <summary>
		/// Sun state set by the owner and turned into mShadowScale by Update; SetSunPitches fills
		/// the two thresholds and the reciprocal of their distance.
		/// </summary>
		private bool mIsSunVisible;
		private bool mIsSunCenterBelowHorizon;
		private float mSunInvisiblePitch;
		private float mSunCenterInvisiblePitch;
		private float mShadowScaleFactor;
		private float mShadowScale;
		private float mSunPitch;

		private Effect mSimpleEffect = null;
		private Effect mPRTEffect = null;
		
		private VertexDeclaration mSimpleVertexDeclaration = null;
		private VertexDeclaration mPRTVertexDeclaration = null;

		private GameCamera mCamera = null;
		private HeightMap mHeightMap = null;
		private TerrainParameters mParameters = null;
		private string mTerrainPath = null;
		/// <summary>
		/// Both values are read only by LoadEffects as PRT effect macros, so they must be set
		/// before the device is created.
		/// </summary>
		private int mShadowMapResolution = 1024;
		private float mShadowMapOffset = 5e-05f;
		#endregion
		
		#region public variables
		public GameCamera Camera
		{
			set { mCamera = value; }
		}

		public int SHNumBands
		{
			get { return mSHNumBands; }
			set { mSHNumBands = value; }
		}

		public HeightMap HeightMap
		{
			get { return mHeightMap; }
		}

		public TerrainParameters TerrainParameters
		{
			get { return mParameters; }
		}

		/// <summary>
		/// Height extent is 255 times HeightScale, and both horizontal extents are the map size
		/// times WidthScale; size 257, WidthScale 2 and HeightScale 0.5 give (514, 127.5, 514).
		/// </summary>
		public Vector3 TerrainSize
		{
			get
			{
				float Heightsize = 255.0f*mParameters.HeightScale;
				float WidthSize = HeightMap.size*mParameters.WidthScale;
				Vector3 size = new Vector3(WidthSize, Heightsize, WidthSize);
				return size;
			}
		}

		public int ShadowMapResolution
		{
			set { mShadowMapResolution = value; }
		}

		public float ShadowMapOffset
		{
			set { mShadowMapOffset = value; }
		}

		public bool IsSunVisible
		{
			set { mIsSunVisible = value; }
		}

		public bool IsSunCenterBelowHorizon
		{
			set { mIsSunCenterBelowHorizon = value; }
		}

		public float SunPitch
		{
			set { mSunPitch = value; }
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// terrainPath is joined to file names without a separator, so it must end with one. The
		/// counts are computed before the Generate calls because those calls size their arrays from
		/// them. The simulation vertices, indices and sub-objects must be filled before the
		/// PRTObject is built at the end.
		/// </summary>
		public TerrainRenderer(Framework framework, GameCamera camera, string terrainPath) : base(framework)
		{
			mMatWorld = Matrix.Identity;
			mMatInvWorldRot = Matrix.Identity;
			mCamera = camera;
			mTerrainPath = terrainPath;
			mParameters = new TerrainParameters(mTerrainPath + "Terrain.xml");
			mHeightMap = new HeightMap();
			mHeightMap.LoadFromBitmap(mTerrainPath + mParameters.HeightMapFileName);
			// Each tile is TileSize² cells of two triangles over a (TileSize+1)² vertex grid;
			// TileSize 16 gives 512 faces, 1536 indices and 289 vertices.
			mNumTileFaces = mParameters.TileSize * mParameters.TileSize * 2;
			mNumTileIndices = mNumTileFaces * 3;
			mNumTileVertices = (mParameters.TileSize + 1) * (mParameters.TileSize + 1);
			// Grid triangles, plus four sides of size-1 two-triangle quads, plus one final quad;
			// size 257 gives 131072 + 2048 + 2 = 133122 faces and 66049 + 2056 + 4 = 68109
			// vertices.
			mNumPRTFaces = (mHeightMap.size - 1) * (mHeightMap.size - 1) * 2 + (mHeightMap.size - 1) * 2 * 4 + 2;
			mNumPRTIndices = mNumPRTFaces * 3;
			mNumPRTVertices = mHeightMap.size * mHeightMap.size + mHeightMap.size * 2 * 4 + 4;
			// Blocks per side squared, plus one for the border; integer division leaves any cells
			// past a whole block out of the grid sub-objects. Size 257 with sub-object size 32
			// gives 8 * 8 + 1 = 65.
			mNumPRTSubObjects = ((mHeightMap.size - 1) / mParameters.PRTSubObjectSize) * ((mHeightMap.size - 1) / mParameters.PRTSubObjectSize) + 1;
			GenerateIndices();
			GenerateVertices();
			GeneratePRTIndices();
			GenerateTileVertices();
			mHeightTransition1.begin = mParameters.Transition1Begin;
			mHeightTransition1.end = mParameters.Transition1End;
			mHeightTransition1.diff = mHeightTransition1.end - mHeightTransition1.begin;
			mSteepTransition1.begin = mParameters.Steep1Begin;
			mSteepTransition2.begin = mParameters.Steep2Begin;
			mSteepTransition1.end = mParameters.Steep1End;
			mSteepTransition2.end = mParameters.Steep2End;
			mSteepTransition1.diff = mSteepTransition1.end - mSteepTransition1.begin;
			mSteepTransition2.diff = mSteepTransition2.end - mSteepTransition2.begin;
			mSteepAngleTransition.begin = mParameters.AngleBegin;
			mSteepAngleTransition.end = mParameters.AngleEnd;
			mSteepAngleTransition.diff = mSteepAngleTransition.end - mSteepAngleTransition.begin;
			// Each factor is 1 / (end - begin); equal begin and end give float infinity rather
			// than an exception.
			mHeightTransition1.transFactor = 1.0f / (mHeightTransition1.end - mHeightTransition1.begin);
			mSteepTransition1.transFactor = 1.0f / (mSteepTransition1.end - mSteepTransition1.begin);
			mSteepTransition2.transFactor = 1.0f / (mSteepTransition2.end - mSteepTransition2.begin);
			// The angle range is scaled to degrees / 90 before taking the reciprocal, matching
			// angleBegin / 90 in LoadEffects; begin 30 and end 60 give 1 / (0.667 - 0.333) = 3.
			mSteepAngleTransition.transFactor = 1.0f / ((mSteepAngleTransition.end / 90) - (mSteepAngleTransition.begin / 90));
			
			// Built last because it takes the simulation arrays filled above.
			mPRTTerrainObject = new PRTObject(mTerrainPath + mParameters.PRTCoeffFileName, mPRTSimulatorVertices, mPRTSimulatorIndices, mPRTSubObjects,
				mParameters.PRTCastsShadow, mParameters.PRTReceivesShadow);
		}
        		#endregion
		
		#region Public Methods

        /// <summary>
        /// Shifts the height blend range by increment and clamps both ends to 0..255, while diff
        /// keeps the width set at construction. Going up, the end clamp sets limitReached: 200..250
        /// plus 10 becomes 210..255 with factor 1/45. Going down, the begin clamp sets it: 5..55
        /// minus 10 becomes 0..45. If the width shrank below diff without that flag, the other end
        /// jumps to 0 or 255. The shaders see the change because every render call resends
        /// trans1Factor and trans1End.
        /// </summary>
        public void ModifyHeightTransition(float increment)
        {
            mHeightTransition1.begin += increment;
            mHeightTransition1.end += increment;
            bool limitReached = false;

            if (increment > 0)
            {
                if (mHeightTransition1.begin > 255)
                {
                    mHeightTransition1.begin = 255;
                }

                if (mHeightTransition1.end > 255)
                {
                    mHeightTransition1.end = 255;
                    limitReached = true;
                }

                if (!limitReached && (mHeightTransition1.end - mHeightTransition1.begin) < mHeightTransition1.diff)
                {
                    mHeightTransition1.begin = 0;
                }
            }
            else
            {
                if (mHeightTransition1.begin < 0)
                {
                    mHeightTransition1.begin = 0;
                    limitReached = true;
                }

                if (mHeightTransition1.end < 0)
                {
                    mHeightTransition1.end = 0;
                }

                if (!limitReached && (mHeightTransition1.end - mHeightTransition1.begin) < mHeightTransition1.diff)
                {
                    mHeightTransition1.end = 255;
                }
            }

            // A zero or negative width falls back to 1, so the factor never divides by zero.
            mHeightTransition1.transFactor = ((mHeightTransition1.end - mHeightTransition1.begin) > 0) ? 1.0f / (mHeightTransition1.end - mHeightTransition1.begin) : 1.0f;          
        }
		#endregion
		
		#region Overridden Methods
		/// <summary>
		/// Everything device-dependent is built through UseCreatedDevice.
		/// </summary>
		protected override void OnCreateDevice(Object sender, DeviceEventArgs e)
		{
			UseCreatedDevice(e.Device);
		}

		/// <summary>
		/// Only the device reference is refreshed; the buffers live in Pool.Managed, which Direct3D
		/// restores after a reset, so none are recreated.
		/// </summary>
		protected override void OnResetDevice(Object sender, DeviceEventArgs e)
		{
			mDevice = e.Device;
		}

		/// <summary>
		/// Managed-pool buffers survive a lost device, so none are released here.
		/// </summary>
		protected override void OnLostDevice(Object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Disposes and nulls each buffer and declaration this class created, so a repeated call
		/// skips what is already gone. Effects and textures came from EffectManager and
		/// TextureManager and are not disposed here.
		/// </summary>
		protected override void OnDestroyDevice(Object sender, EventArgs e)
		{
			if(mTerrainTiles != null)
			{
				for(int i = 0; i < mTerrainTiles.Length; i++)
				{
					if(mTerrainTiles[i].TilePRTVertexBuffer != null)
					{
						mTerrainTiles[i].TilePRTVertexBuffer.Dispose();
						mTerrainTiles[i].TilePRTVertexBuffer = null;
					}
					if(mTerrainTiles[i].TileStdVertexBuffer != null)
					{
						mTerrainTiles[i].TileStdVertexBuffer.Dispose();
						mTerrainTiles[i].TileStdVertexBuffer = null;
					}
				}
			}

			if(mTileIndexBuffer != null)
			{
				mTileIndexBuffer.Dispose();
				mTileIndexBuffer = null;
			}

			if(mSimpleVertexDeclaration != null)
			{
				mSimpleVertexDeclaration.Dispose();
				mSimpleVertexDeclaration = null;
			}
			if(mPRTVertexDeclaration != null)
			{
				mPRTVertexDeclaration.Dispose();
				mPRTVertexDeclaration = null;
			}
		}

		/// <summary>
		/// Order matters: the buffers need mDevice, and the textures must be loaded before
		/// LoadEffects binds them into both effects. The PRT buffers and declaration are not built
		/// here; BuildRenderablePRTObject creates them once coefficients exist.
		/// </summary>
		public override void UseCreatedDevice(Microsoft.DirectX.Direct3D.Device device)
		{
			mDevice = device;

			InitTerrain();

			mSimpleVertexDeclaration = new VertexDeclaration(mDevice, StdVertex.VertexElements);

			mHeightTexture1 = TextureManager.GetInstance(mFramework).LoadTexture(device, mTerrainPath + mParameters.HeightTexture1);
			mHeightTexture2 = TextureManager.GetInstance(mFramework).LoadTexture(device, mTerrainPath + mParameters.HeightTexture2);
			mSteepTexture = TextureManager.GetInstance(mFramework).LoadTexture(device, mTerrainPath + mParameters.SteepTexture);

			LoadEffects(device);
		}
		
        private void InitTerrain()
		{
			CreateIndexBuffer();
			CreateVertexBuffer();
		}

		/// <summary>
		/// Compiles the PRT effect with three defines, band² coefficients (4 bands give 16), the
		/// shadow map size and the depth offset, and then sends the same static parameters to both
		/// effects. Apart from the height transition, nothing here is resent later, so the water
		/// height and textures must be final before the device is created.
		/// </summary>
		private void LoadEffects(Device device)
		{
			Macro[] macro = new Macro[3];
			macro[0].Name = "NumCoefficients";
			macro[0].Definition = String.Format("{0}", mSHNumBands * mSHNumBands);
			macro[1].Name = "SHADOWMAPSIZE";
			macro[1].Definition = String.Format("{0}", mShadowMapResolution);
			macro[2].Name = "SHADOWEPSILON";
			// Invariant culture keeps a period as the decimal separator, so 5e-05 is written as
			// 5E-05 in every locale.
			macro[2].Definition = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", mShadowMapOffset);
			ShaderFlags flags = ShaderFlags.None;
			
			mSimpleEffect = EffectManager.GetInstance(mFramework).CreateEffect(mDevice, "Terrain/Terrain.fx", null, flags);
			mPRTEffect = EffectManager.GetInstance(mFramework).CreateEffect(device, "PRT/PRTTerrain.fx", macro, flags);
			
			// The fourth component is the water height lowered by 0.5, so height 10 gives (0, 1,
			// 0, 9.5); it is set only once.
			Vector4 clipPlane = new Vector4(0.0f, 1.0f, 0.0f, mWaterHeight - 0.5f); 

			mPRTEffect.SetValue("heightScale", mParameters.HeightScale);
			mPRTEffect.SetValue("clipPlane", clipPlane);
			mPRTEffect.SetValue("heightTexture1", mHeightTexture1);
			mPRTEffect.SetValue("heightTexture2", mHeightTexture2);
			mPRTEffect.SetValue("steepTexture", mSteepTexture);
			mPRTEffect.SetValue("trans1Factor", mHeightTransition1.transFactor);
			mPRTEffect.SetValue("trans1End", mHeightTransition1.end);
			mPRTEffect.SetValue("steep1Factor", mSteepTransition1.transFactor);
			mPRTEffect.SetValue("steep2Factor", mSteepTransition2.transFactor);
			mPRTEffect.SetValue("angleFactor", mSteepAngleTransition.transFactor);
			mPRTEffect.SetValue("steep1Begin", mSteepTransition1.begin);
			mPRTEffect.SetValue("steep2End", mSteepTransition2.end);
			// Divided by 90 to match the scale used for angleFactor.
			mPRTEffect.SetValue("angleBegin", mSteepAngleTransition.begin / 90);

			mSimpleEffect.SetValue("heightScale", mParameters.HeightScale);
			mSimpleEffect.SetValue("clipPlane", clipPlane);
			mSimpleEffect.SetValue("heightTexture1", mHeightTexture1);
			mSimpleEffect.SetValue("heightTexture2", mHeightTexture2);
			mSimpleEffect.SetValue("steepTexture", mSteepTexture);
			mSimpleEffect.SetValue("trans1Factor", mHeightTransition1.transFactor);
			mSimpleEffect.SetValue("trans1End", mHeightTransition1.end);			
			mSimpleEffect.SetValue("steep1Factor", mSteepTransition1.transFactor);
			mSimpleEffect.SetValue("steep2Factor", mSteepTransition2.transFactor);
			mSimpleEffect.SetValue("angleFactor", mSteepAngleTransition.transFactor);
			mSimpleEffect.SetValue("steep1Begin", mSteepTransition1.begin);
			mSimpleEffect.SetValue("steep2End", mSteepTransition2.end);
			mSimpleEffect.SetValue("angleBegin", mSteepAngleTransition.begin / 90);
		}

		/// <summary>
		/// Splits the grid into square sub-objects, each with its own index list into the shared
		/// simulation vertices. Block column i is the outer loop and block row j the inner one, and
		/// cell (k, l) fills slots from (k + l*size)*6. Vertex numbers are row*mapSize + column,
		/// with row j*size + l and column i*size + k. Map 257, block 32, i=1, j=0, k=l=0 gives the
		/// first triangle 32, 289, 290.
		/// </summary>
		private void GeneratePRTIndices()
		{
			int i,j,k,l,m,n,p;
			mPRTSubObjects = new PRTObject.PRTSubObject[mNumPRTSubObjects];

			int PRTSubObjects = (mHeightMap.size-1) / mParameters.PRTSubObjectSize;
			int PRTSubObjectNumIndices = mParameters.PRTSubObjectSize * mParameters.PRTSubObjectSize * 2 * 3;
			int SubObjectIterator = 0;
			for(i = 0; i < PRTSubObjects; i++)
			{
				for(j = 0; j < PRTSubObjects; j++)
				{
					
					mPRTSubObjects[SubObjectIterator].NumIndices = PRTSubObjectNumIndices;
					mPRTSubObjects[SubObjectIterator].Indices = new int[PRTSubObjectNumIndices];

					for(k = 0; k < mParameters.PRTSubObjectSize; k++)
					{
						for(l = 0; l < mParameters.PRTSubObjectSize; l++)
						{
							n = (k + l * mParameters.PRTSubObjectSize) * 6;
							m = j * mParameters.PRTSubObjectSize * mHeightMap.size;
							p = i * mParameters.PRTSubObjectSize;

							mPRTSubObjects[SubObjectIterator].Indices[n + 0] = l * mHeightMap.size + m + k + p;
							mPRTSubObjects[SubObjectIterator].Indices[n + 1] = (l + 1) * mHeightMap.size + m + k + p;
							mPRTSubObjects[SubObjectIterator].Indices[n + 2] = (l + 1) * mHeightMap.size + m + (k + 1) + p;
							mPRTSubObjects[SubObjectIterator].Indices[n + 3] = l * mHeightMap.size + m + (k + 1) + p;
							mPRTSubObjects[SubObjectIterator].Indices[n + 4] = l * mHeightMap.size + m + k + p;
							mPRTSubObjects[SubObjectIterator].Indices[n + 5] = (l + 1) * mHeightMap.size + m + (k + 1) + p;
						}
					}
					SubObjectIterator++;
					}
			}

			// The last sub-object repeats the border triangles that GenerateIndices appends: four
			// runs of size-1 quads join the vertex ring starting at size*size with the ring 4*size
			// later, and one quad covers the last four vertices. Size 257 gives (2048 + 2) * 3 =
			// 6150 indices.
			SubObjectIterator = mNumPRTSubObjects - 1;
			PRTSubObjectNumIndices = ((mHeightMap.size - 1) * 2 * 4 + 2) * 3;
			mPRTSubObjects[SubObjectIterator].NumIndices = PRTSubObjectNumIndices;
			mPRTSubObjects[SubObjectIterator].Indices = new int[PRTSubObjectNumIndices];
			int o = 0;
			int q = mHeightMap.size * mHeightMap.size;
			int r = mHeightMap.size * mHeightMap.size + 4 * mHeightMap.size;

			for(i = 0; i < 4; i++)
			{
				for(j = 0; j < mHeightMap.size - 1; j++)
				{
					mPRTSubObjects[SubObjectIterator].Indices[o + 0] = q;
					mPRTSubObjects[SubObjectIterator].Indices[o + 1] = q + 1;
					mPRTSubObjects[SubObjectIterator].Indices[o + 2] = r;
					mPRTSubObjects[SubObjectIterator].Indices[o + 3] = q + 1;
					mPRTSubObjects[SubObjectIterator].Indices[o + 4] = r + 1;
					mPRTSubObjects[SubObjectIterator].Indices[o + 5] = r;
					o += 6;
					q++;
					r++;
				}
				// Steps past the last vertex of each side, so each side uses size vertices per
				// ring while forming only size-1 quads.
				q++;
				r++;
			}
			// After the loop r is size*size + 8*size, the first of the four trailing vertices.
			mPRTSubObjects[SubObjectIterator].Indices[o + 0] = r;
			mPRTSubObjects[SubObjectIterator].Indices[o + 1] = r + 1;
			mPRTSubObjects[SubObjectIterator].Indices[o + 2] = r + 2;
			mPRTSubObjects[SubObjectIterator].Indices[o + 3] = r + 1;
			mPRTSubObjects[SubObjectIterator].Indices[o + 4] = r + 3;
			mPRTSubObjects[SubObjectIterator].Indices[o + 5] = r + 2;
		}

		/// <summary>
		/// Builds two triangle lists with one cell pattern, (row, col), (row+1, col), (row+1,
		/// col+1) and then (row, col+1), (row, col), (row+1, col+1). The first is a single tile's
		/// list, used by every tile; the second covers the full simulation grid and is followed by
		/// its border triangles.
		/// </summary>
		private void GenerateIndices()
		{
			// generate and fill the index buffer
			mTileIndices = new int[mNumTileIndices];
			int iterator;
			int i, j;

			iterator = 0;
			
			for(i = 0; i < mParameters.TileSize; i++)
			{
				for(j = 0; j < mParameters.TileSize; j++)
				{
					// Columns are the outer loop, so cells are stored column by column; with
					// TileSize 16 the first cell gives 0, 17, 18, 1, 0, 18.
					mTileIndices[iterator] = j * (mParameters.TileSize + 1) + i;
					mTileIndices[iterator + 1] = (j + 1) * (mParameters.TileSize + 1) + i;
					mTileIndices[iterator + 2] = (j + 1) * (mParameters.TileSize + 1) + (i + 1);
					mTileIndices[iterator + 3] = j * (mParameters.TileSize + 1) + (i + 1);
					mTileIndices[iterator + 4] = j * (mParameters.TileSize + 1) + i;
					mTileIndices[iterator + 5] = (j + 1) * (mParameters.TileSize + 1) + (i + 1);
					
					iterator += 6;
				}
			}

			iterator = 0;
			// generate and fill the index buffer
			mPRTSimulatorIndices = new int[mNumPRTIndices];
			
			for(i = 0; i < (mHeightMap.size-1); i++)
			{
				for(j = 0; j < (mHeightMap.size - 1); j++)
				{
					// Same pattern over the full grid with stride mHeightMap.size, filling the
					// first (size-1)² * 6 entries.
					mPRTSimulatorIndices[iterator] = j * (mHeightMap.size) + i;
					mPRTSimulatorIndices[iterator + 1] = (j + 1) * (mHeightMap.size) + i;
					mPRTSimulatorIndices[iterator + 2] = (j + 1) * (mHeightMap.size) + (i + 1);
					mPRTSimulatorIndices[iterator + 3] = j * (mHeightMap.size) + (i + 1);
					mPRTSimulatorIndices[iterator + 4] = j * (mHeightMap.size) + i;
					mPRTSimulatorIndices[iterator + 5] = (j + 1) * (mHeightMap.size) + (i + 1);
					
					iterator += 6;
				}
			}
			// The border triangles start right after the grid entries and use the two vertex rings
			// that follow the size*size grid vertices.
			int iteratorStart = (mHeightMap.size - 1) * (mHeightMap.size - 1) * 6;
			int start = mHeightMap.size * mHeightMap.size;
			int end = mHeightMap.size * mHeightMap.size + 4 * mHeightMap.size;

			iterator = 0;
			// iterator is reused here as the side counter, four sides in all.
			for(; iterator < 4; iterator++)
			{
				for(i = 0; i < mHeightMap.size - 1; i++)
				{
					mPRTSimulatorIndices[iteratorStart + 0] = start;
					mPRTSimulatorIndices[iteratorStart + 1] = start + 1;
					mPRTSimulatorIndices[iteratorStart + 2] = end;
					mPRTSimulatorIndices[iteratorStart + 3] = start + 1;
					mPRTSimulatorIndices[iteratorStart + 4] = end + 1;
					mPRTSimulatorIndices[iteratorStart + 5] = end;
					iteratorStart += 6;
					start++;
					end++;
				}

				start++;
				end++;
			}

			// The trailing quad over the last four vertices fills the final six entries, matching
			// the + 2 faces counted in the constructor.
			mPRTSimulatorIndices[iteratorStart + 0] = end;
			mPRTSimulatorIndices[iteratorStart + 1] = end + 1;
			mPRTSimulatorIndices[iteratorStart + 2] = end + 2;
			mPRTSimulatorIndices[iteratorStart + 3] = end + 1;
			mPRTSimulatorIndices[iteratorStart + 4] = end + 3;
			mPRTSimulatorIndices[iteratorStart + 5] = end + 2;
		}

		/// <summary>
		/// Adds each grid triangle's cross product to its three vertices and then normalizes, so
		/// larger triangles weigh more, since the cross length is twice the area. The sums add to
		/// whatever Normal already holds, so normals must start at zero. Only the first (size-1)² *
		/// 6 indices and the first size*size vertices are processed; border vertices keep their
		/// current normals.
		/// </summary>
		private void CalcVertexNormals()
		{
			int iterator;
			int end;

			int colEnd = (mHeightMap.size - 1) * (mHeightMap.size - 1) * 2 * 3;
			end = mHeightMap.size * mHeightMap.size;
		
			iterator = 0;
			for(;iterator < colEnd; iterator += 3)
			{
				Vector3 V1 = mPRTSimulatorVertices[mPRTSimulatorIndices[iterator + 1]].Position -
					mPRTSimulatorVertices[mPRTSimulatorIndices[iterator]].Position;
				Vector3 V2 = mPRTSimulatorVertices[mPRTSimulatorIndices[iterator + 2]].Position -
					mPRTSimulatorVertices[mPRTSimulatorIndices[iterator]].Position;

				Vector3 normal = Vector3.Cross(V1,V2);
				mPRTSimulatorVertices[mPRTSimulatorIndices[iterator]].Normal +=
					normal;
				mPRTSimulatorVertices[mPRTSimulatorIndices[iterator + 1]].Normal +=
					normal;
				mPRTSimulatorVertices[mPRTSimulatorIndices[iterator + 2]].Normal +=
					normal;
			}

			iterator = 0;
			for(;iterator < end; iterator++)
			{
				mPRTSimulatorVertices[iterator].Normal.Normalize();				
			}
		}

		/// <summary>
		/// Uploads each tile's standard vertices into its own write-only managed buffer of
		/// mNumTileVertices 32-byte entries; mTerrainTiles and every TileStdVertices must be filled
		/// before the device is created.
		/// </summary>
		private void CreateVertexBuffer()
		{		
			for(int i = 0; i < mTerrainTiles.Length; i++)
			{
				mTerrainTiles[i].TileStdVertexBuffer = new VertexBuffer(typeof(StdVertex), mNumTileVertices, mDevice, 
					Usage.WriteOnly, VertexFormats.None, Pool.Managed);
				mTerrainTiles[i].TileStdVertexBuffer.SetData(mTerrainTiles[i].TileStdVertices, 0, LockFlags.None);
			}
		}

		/// <summary>
		/// One 32-bit index list shared by every tile in both the standard and the PRT passes.
		/// </summary>
		private void CreateIndexBuffer()
		{
			mTileIndexBuffer = new IndexBuffer(typeof (int), mNumTileIndices, mDevice, Usage.WriteOnly,
											   Pool.Managed);
			mTileIndexBuffer.SetData(mTileIndices, 0, LockFlags.None);
		}
		
		/// <summary>
		/// Stores the thresholds and the reciprocal of their distance for Update; -5 and 0 give
		/// 0.2, and equal pitches make the factor infinite.
		/// </summary>
		public void SetSunPitches(float sunInvisiblePitch, float sunCenterInvisiblePitch)
		{
			mSunInvisiblePitch = sunInvisiblePitch;
			mSunCenterInvisiblePitch = sunCenterInvisiblePitch;
			float invDif = System.Math.Abs(mSunInvisiblePitch - mSunCenterInvisiblePitch);
			mShadowScaleFactor = 1.0f / invDif;
		}

		/// <summary>
		/// Allocates a new one-element array on each read; the terrain supplies a single PRTObject.
		/// </summary>
		public PRTObject[] prtObjects
		{
			get
			{
				PRTObject[] objects = new PRTObject[1] {mPRTTerrainObject};
				return objects;
			}
		}

		/// <summary>
		/// Copies per-vertex coefficients from the simulation mesh into each tile and uploads them.
		/// It needs the device for CreatePRTBuffers, mTerrainTiles holding tiles² entries, and
		/// coefficients already loaded in mPRTTerrainObject.
		/// </summary>
		public void BuildRenderablePRTObject(int shNumBands)
		{
			mSHNumBands = shNumBands;

			// create terrain tiles
			int tiles = (mHeightMap.size-1) / mParameters.TileSize;
			int terrainTileIterator = 0;
			int coordinateIterator;
			int j;
			int k;
			// Tiles are filled row by row, so tile index = tileRow * tiles + tileColumn.
			for(coordinateIterator = 0; coordinateIterator < tiles; coordinateIterator++)
			{
				for(j = 0; j < tiles; j++)
				{
					mTerrainTiles[terrainTileIterator].TilePRTVertices = new PRTRenderVertexVSH[mNumTileVertices];

					int terrainTileVerticesIterator = 0;
					for(k = 0; k <= mParameters.TileSize; k++)
					{
						for(int l = 0; l <= mParameters.TileSize; l++)
						{
							// Tile vertex (k, l) maps to grid row coordinateIterator*TileSize + k
							// and column j*TileSize + l; size 257, TileSize 16, tile row 1, column
							// 2 start at 16*257 + 32 = 4144. Edge vertices go into both
							// neighbouring tiles because k and l run to TileSize inclusive.
							int index = coordinateIterator * mParameters.TileSize * mHeightMap.size +
								k * (mHeightMap.size) + (j * mParameters.TileSize + l);
							
							// Cloned, so each tile owns a separate coefficient array rather than
							// sharing the simulation vertex's.
							mTerrainTiles[terrainTileIterator].TilePRTVertices[terrainTileVerticesIterator].Coefficients = (float[])mPRTTerrainObject.Vertices[index].Coefficients.Clone();
							terrainTileVerticesIterator++;
						}
					}
					terrainTileIterator++;
				}
			}
			CreatePRTBuffers();
		}
		
		private void CreatePRTBuffers()
		{
			// The stride comes from the first vertex, so every coefficient array must write
			// exactly this many bytes or later vertices misalign.
			mTilePRTVertexSize = mTerrainTiles[0].TilePRTVertices[0].SizeInBytes;
			for(int t = 0; t < mTerrainTiles.Length; t++)
			{
				// create vertex buffer to store the PRT data efficient
				mTerrainTiles[t].TilePRTVertexBuffer = new VertexBuffer(mDevice, 
					mTilePRTVertexSize * mNumTileVertices, Usage.WriteOnly, 
					VertexFormats.None, Pool.Managed);

				// Offset 0 and size 0 lock the whole buffer; coefficients are written back to back
				// in tile vertex order.
				GraphicsStream stream = mTerrainTiles[t].TilePRTVertexBuffer.Lock(0, 0, LockFlags.None); 
				for(int t2 = 0; t2 < mNumTileVertices; t2++)
				{
					stream.Write(mTerrainTiles[t].TilePRTVertices[t2].Coefficients);
				}
				mTerrainTiles[t].TilePRTVertexBuffer.Unlock();
			}

			// Created only here, so RenderPRTShared and RenderPRTShadowMapped need
			// BuildRenderablePRTObject to have run first.
			mPRTVertexDeclaration = new VertexDeclaration(mDevice, GetPRTVertexDeclarationElements());
		}

		public int RenderPRT(Device device, float elapsedTime, SHLight prtLight)
		{
			int renderedFaces = 0;

			// Alpha blending is on only for this pass and switched off before returning; tiles are
			// culled by the flags from Update.
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

			Matrix vpMatrix = mMatWorld * mCamera.ViewMatrix * mCamera.ProjectionMatrix;
			mPRTEffect.SetValue("matWorldViewProj", vpMatrix);
			
            mPRTEffect.Technique = "RenderWithPrt";
            renderedFaces = RenderPRTShared(device, elapsedTime, prtLight, false);

			device.RenderState.AlphaBlendEnable = false;
			
			return renderedFaces;
		}

		public int RenderPRTReflection(Device device, float elapsedTime, SHLight prtLight)
		{
			int renderedFaces = 0;
		
			// Mirrors the view through the plane y = mWaterHeight, so with water at 10 a point at
			// y 15 is drawn as if at y 5. Mirroring reverses winding, so culling flips to
			// clockwise and goes back to counter-clockwise afterwards. Every tile is drawn because
			// the flags from Update need not match the mirrored view.
			device.RenderState.CullMode = Cull.Clockwise;
			Matrix reflect = Matrix.Identity;
			Plane waterPlane = new Plane(0,1,0,-mWaterHeight);
			reflect.Reflect(waterPlane);
			Matrix viewTemp = reflect * mCamera.ViewMatrix;
			Matrix vpMatrix = mMatWorld * viewTemp * mCamera.ProjectionMatrix;
			mPRTEffect.SetValue("matWorldViewProj", vpMatrix);

			mPRTEffect.Technique = "RenderReflectionWithPrt";
			renderedFaces = RenderPRTShared(device, elapsedTime, prtLight, true);

			device.RenderState.CullMode = Cull.CounterClockwise;
			
			return renderedFaces;
		}

        /// <summary>
        /// Draws tiles with mSimpleEffect using the technique, index buffer, vertex declaration and
        /// matWorldViewProj the caller set, and adds the inverted world matrix, light direction,
        /// colours and current height transition. A drawn tile counts its faces once, even if the
        /// effect has several passes.
        /// </summary>
        public int RenderShared(Device device, float elapsedTime, DirectionalLight dirLight, bool noCulling)
        {
            int renderedFaces = 0;

            Matrix invWorldRotationMatrix = mMatWorld;
            Vector4 lightDir = new Vector4(dirLight.LightDirection.X, dirLight.LightDirection.Y,
                                           dirLight.LightDirection.Z, 0.0f);
            invWorldRotationMatrix.Invert();
            // w is 0, so the length used for normalizing comes from xyz alone; the effect receives
            // the negated direction.
            lightDir.Normalize();

            mSimpleEffect.SetValue("matInvWorld", invWorldRotationMatrix);
            mSimpleEffect.SetValue("lightDir", -lightDir);
            mSimpleEffect.SetValue("diffuseColor", dirLight.LightColor);
            mSimpleEffect.SetValue("shadowColor", dirLight.ShadowColor);
            mSimpleEffect.SetValue("trans1Factor", mHeightTransition1.transFactor);
            mSimpleEffect.SetValue("trans1End", mHeightTransition1.end);
			
            for (int t = 0; t < mTerrainTiles.Length; t++)
            {
                if (mTerrainTiles[t].IsVisible || noCulling)
                {
                    device.SetStreamSource(0, mTerrainTiles[t].TileStdVertexBuffer, 0);
                    int numPass = mSimpleEffect.Begin(FX.None);
                    for (int j = 0; j < numPass; j++)
                    {
                        mSimpleEffect.BeginPass(j);
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNumTileVertices, 0,
                                                            mNumTileFaces);
                        mSimpleEffect.EndPass();
                    }
                    mSimpleEffect.End();
                    renderedFaces += mNumTileFaces;
                }
            }

            return renderedFaces;
        }

		/// <summary>
		/// Sets the index buffer and PRT declaration itself and calls UpdateLight before
		/// RotatedCoefficients is read. Each tile is then drawn from two streams: stream 0 carries
		/// position, normal and texture coordinate, stream 1 the coefficients at stride
		/// mTilePRTVertexSize. The technique and matWorldViewProj come from the caller.
		/// </summary>
		public int RenderPRTShared(Device device, float elapsedTime, SHLight prtLight, bool noCulling)
		{
			int renderedFaces = 0;
			device.Indices = mTileIndexBuffer;
			device.VertexDeclaration = mPRTVertexDeclaration;
			prtLight.UpdateLight(mMatInvWorldRot);

			mPRTEffect.SetValue("matWorld", mMatWorld);
			mPRTEffect.SetValue("vLightCoefficients", prtLight.RotatedCoefficients);
			mPRTEffect.SetValue("lightScale", prtLight.ScaleFactor);
			mPRTEffect.SetValue("cLight", prtLight.LightColor);
			
			mPRTEffect.SetValue("trans1Factor", mHeightTransition1.transFactor);
			mPRTEffect.SetValue("trans1End", mHeightTransition1.end);

			for(int t = 0; t < mTerrainTiles.Length; t++)
			{
				if(mTerrainTiles[t].IsVisible || noCulling)
				{
					device.SetStreamSource(0, mTerrainTiles[t].TileStdVertexBuffer, 0);
					device.SetStreamSource(1, mTerrainTiles[t].TilePRTVertexBuffer, 0, mTilePRTVertexSize);					
					
					int numPass = mPRTEffect.Begin(FX.None);
					for(int j = 0; j < numPass; j++)
					{
						mPRTEffect.BeginPass(j);
						device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNumTileVertices, 0, mNumTileFaces);
						mPRTEffect.EndPass();
					}
					mPRTEffect.End();
					renderedFaces += mNumTileFaces;
				}
			}

			return renderedFaces;
		}	

		public void Update(float elapsedTime, ViewFrustum frustum)
		{
			// Any result other than NotVisible, partial overlap included, marks a tile visible.
			for(int i = 0; i < mTerrainTiles.Length; i++)
			{
				if(frustum.CullAABB(mTerrainTiles[i].TileBoundingBox) == ViewFrustum.Visibility.NotVisible)
				{
					mTerrainTiles[i].IsVisible = false;
				}
				else
				{
					mTerrainTiles[i].IsVisible = true;
				}
			}
			// Fades linearly while the sun is visible with its centre below the horizon: pitches
			// -5 and 0 with sun pitch -2 give |-2 + 5| * 0.2 = 0.6. The scale is 0 when the sun is
			// hidden and 1 otherwise, and is not clamped.
			if(mIsSunVisible && mIsSunCenterBelowHorizon)
			{
				mShadowScale = System.Math.Abs(mSunPitch - mSunInvisiblePitch) * mShadowScaleFactor;
			}
			else if(!mIsSunVisible)
			{
				mShadowScale = 0.0f;
			}
			else
			{
				mShadowScale = 1.0f;
			}
		}

		/// <summary>
		/// Renders the terrain with directional light.
		/// </summary>
		/// <param name="device">The current device.</param>
		/// <param name="elapsedTime">Elapsed time since the last call.</param>
        /// <param name="dirLight">The processed light for the directional light</param>
		/// <returns>The amount of faces that were drawn</returns>
		public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
		{
			int renderedFaces = 0;

			// The index buffer and simple declaration are set here because RenderShared takes them
			// from the caller.
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
			device.Indices = mTileIndexBuffer;
			device.VertexDeclaration = mSimpleVertexDeclaration;
			

			Matrix vpMatrix = mMatWorld * mCamera.ViewMatrix * mCamera.ProjectionMatrix;

			mSimpleEffect.SetValue("matWorldViewProj", vpMatrix);

			mSimpleEffect.Technique = "Render";
            renderedFaces = RenderShared(device, elapsedTime, dirLight, false);

			device.RenderState.AlphaBlendEnable = false;
		

			return renderedFaces;
		}

        /// <summary>
        /// Renders the reflection of the terrain with directional light.
        /// </summary>
        /// <param name="device">The current device.</param>
        /// <param name="elapsedTime">Elapsed time since the last call.</param>
        /// <param name="dirLight">The processed light for the directional light</param>
        /// <returns>The amount of faces that were drawn</returns>
        public int RenderReflection(Device device, float elapsedTime, DirectionalLight dirLight)
        {
            int renderedFaces = 0;
			
            // Same mirroring and culling flip as RenderPRTReflection, using the simple effect's
            // RenderReflection technique with every tile drawn.
            device.RenderState.CullMode = Cull.Clockwise;
            device.Indices = mTileIndexBuffer;
            device.VertexDeclaration = mSimpleVertexDeclaration;
            Matrix reflect = Matrix.Identity;
            Plane waterPlane = new Plane(0, 1, 0, -mWaterHeight);
            reflect.Reflect(waterPlane);
            Matrix viewTemp = reflect * mCamera.ViewMatrix;
            Matrix vpMatrix = mMatWorld * viewTemp * mCamera.ProjectionMatrix;
			
            mSimpleEffect.SetValue("matWorldViewProj", vpMatrix);

            mSimpleEffect.Technique = "RenderReflection";

            renderedFaces = RenderShared(device, elapsedTime, dirLight, true);

             	device.RenderState.CullMode = Cull.CounterClockwise;
			

			
            return renderedFaces;
        }

		/// <summary>
		/// The reflection passes use the new height on their next call, but the clip plane keeps
		/// the value read by LoadEffects.
		/// </summary>
		public void SetWaterHeight(float value)
		{
			mWaterHeight = value;
		}

		public int RenderPRTShadowMapped(Device device, float elapsedTime, SHLight prtLight, DirectionalLight dirLight, Texture shadowMap, Texture proofMap)
		{
			int renderedFaces = 0;

			// render the terrain
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

			// begin RenderTerrain
			Matrix viewProjMatrix = mMatWorld * mCamera.ViewMatrix * mCamera.ProjectionMatrix;
			// matTextureGen takes world positions through the light's view-projection and the
			// scale-bias matrix, and viewToLight takes view-space positions back through the
			// inverse camera view into light projection space.
			Matrix texGenMat = mMatWorld *  dirLight.MatLightViewProjection * dirLight.MatScaleBias;
			Matrix viewToLight = Matrix.Invert(mCamera.ViewMatrix) * dirLight.MatLightViewProjection;
			Matrix worldView = (mMatWorld * mCamera.ViewMatrix);
			Matrix projection = mCamera.ProjectionMatrix;
			Vector4 lightDir = new Vector4(dirLight.LightDirection.X,
				dirLight.LightDirection.Y, dirLight.LightDirection.Z, 0);
			lightDir.Normalize();
			
			mPRTEffect.SetValue("matWorldView", worldView);
			mPRTEffect.SetValue("matWorld", mMatWorld);
			mPRTEffect.SetValue("matProj", projection);
			mPRTEffect.SetValue("matViewToLightProj", viewToLight);
			mPRTEffect.SetValue("lightDirection", lightDir);
			mPRTEffect.Technique = "RenderWithPrtShadowMapped";

			device.Indices = mTileIndexBuffer;
			device.VertexDeclaration = mPRTVertexDeclaration;
			prtLight.UpdateLight(mMatInvWorldRot);

			mPRTEffect.SetValue("matWorldViewProj", viewProjMatrix);
			mPRTEffect.SetValue("matWorld", mMatWorld);
			mPRTEffect.SetValue("matLightViewProj", mMatWorld * dirLight.MatLightViewProjection);
			mPRTEffect.SetValue("matTextureGen", texGenMat);
			mPRTEffect.SetValue("vLightCoefficients", prtLight.RotatedCoefficients);
			mPRTEffect.SetValue("lightScale", prtLight.ScaleFactor);
			mPRTEffect.SetValue("cLight", prtLight.LightColor);
			
			mPRTEffect.SetValue("shadowMapTexture", shadowMap);
			// mShadowScale comes from the latest Update, so Update must run before this pass.
			mPRTEffect.SetValue("shadowIntensity", mShadowScale);
			mPRTEffect.SetValue("shadowColor", prtLight.ShadowColor);
			mPRTEffect.SetValue("trans1Factor", mHeightTransition1.transFactor);
			mPRTEffect.SetValue("trans1End", mHeightTransition1.end);

			for(int t = 0; t < mTerrainTiles.Length; t++)
			{
				// This pass has no noCulling option; only tiles that Update marked visible are
				// drawn.
				if(mTerrainTiles[t].IsVisible)
				{
					device.SetStreamSource(0, mTerrainTiles[t].TileStdVertexBuffer, 0);
					device.SetStreamSource(1, mTerrainTiles[t].TilePRTVertexBuffer, 0, mTilePRTVertexSize);					
					
					int numPass = mPRTEffect.Begin(FX.None);
					for(int j = 0; j < numPass; j++)
					{
						mPRTEffect.BeginPass(j);
						device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNumTileVertices, 0, mNumTileFaces);
						mPRTEffect.EndPass();
					}
					mPRTEffect.End();
					renderedFaces += mNumTileFaces;
				}
			}
			device.RenderState.AlphaBlendEnable = false;

			// end RenderTerrain
			return renderedFaces;
		}

		/// <summary>
		/// Draws through the light's view-projection with the CreateShadowMap technique and the
		/// light's near and far planes. It ignores IsVisible, so tiles outside the frustum given to
		/// Update still reach the shadow map.
		/// </summary>
		public int RenderToShadowMap(Device device, float elapsedTime, DirectionalLight dirLight)
		{
			int renderedFaces = 0;
			device.Indices = mTileIndexBuffer;
			device.VertexDeclaration = mSimpleVertexDeclaration;

			Matrix worldViewProjMatrix = mMatWorld * dirLight.MatLightViewProjection;
			mSimpleEffect.SetValue("matLightWorldViewProj", worldViewProjMatrix);
			mSimpleEffect.SetValue("farPlane", dirLight.FarPlane);
			mSimpleEffect.SetValue("nearPlane", dirLight.NearPlane);

			mSimpleEffect.Technique = "CreateShadowMap";


			for(int t = 0; t < mTerrainTiles.Length; t++)
			{
				device.SetStreamSource(0, mTerrainTiles[t].TileStdVertexBuffer, 0);
				int numPass = mSimpleEffect.Begin(FX.None);
				for(int j = 0; j < numPass; j++)
				{
					mSimpleEffect.BeginPass(j);
					device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNumTileVertices, 0, mNumTileFaces);
					mSimpleEffect.EndPass();
				}
				mSimpleEffect.End();
				renderedFaces += mNumTileFaces;
			}
			return renderedFaces;
		}

		#endregion
	}
}
