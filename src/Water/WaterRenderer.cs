/*
 * Builds and draws an animated water surface: a Width by Width vertex grid whose heights are
 * rebuilt on the CPU every frame. The constructor reads Water.xml and a grayscale wave map.
 * UseCreatedDevice then fills a looping noise volume and creates the buffers, effect and wave
 * texture, so it must run before Render. Update advances the clock mTotalTime and sets the
 * specular scale from the sun state given through the properties and SetSunPitches. Render
 * rebuilds the vertices for that time, feeds the effect and draws each pass.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia;
using DaltaVia.Terrain;
using DaltaVia.Helpers;
using DaltaVia.Game;
using DaltaVia.Managers;

namespace DaltaVia.Water
{
	public class WaterRenderer : DeviceUser, IRenderer
	{
		private Device mDevice;
		private VertexBuffer mVertexBuffer;
		private IndexBuffer mIndexBuffer;
		/// <summary>
		/// Kept on the CPU too, because CalcVertexNormals walks it every frame.
		/// </summary>
		private int [] mIndices;
		private Vertex [] mVertices;
		private int mNrIndices;
		private int mNrVertices;
		private int mNrFaces;
		private Effect mEffect;
		private VertexDeclaration mVertexDeclaration;
		private Texture mWaveTexture;
		private Texture mReflectTexture;
		private CubeTexture mCubeMap;
		/// <summary>
		/// Per-vertex blend weight from 0 to 1 taken from the wave map, indexed [column, row]; 1
		/// keeps the vertex flat at WaterHeight.
		/// </summary>
		private float [,] mWaterMap;
		/// <summary>
		/// mNoise holds raw random values; mNoiseCube holds smoothed heights whose third index acts
		/// as a looping time axis.
		/// </summary>
		private float [, ,] mNoise, mNoiseCube;
		private float mTotalTime=0;
		private GameCamera mCamera;
		
		private bool mIsSunVisible;
		private bool mIsSunCenterBelowHorizon;
		/// <summary>
		/// Pitches from SetSunPitches between which Update ramps the specular scale from 0 to 1.
		/// </summary>
		private float mSunInvisiblePitch;
		private float mSunCenterInvisiblePitch;
		private float mSpecularScaleFactor;
		private float mSpecularScale;
		private float mSunPitch;

		/// <summary>
		/// Sequential layout puts Position at byte 0 and Normal at byte 12, matching
		/// VertexElements, for a 24-byte stride.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Vertex
		{
			public Vector3 Position;
			public Vector3 Normal;

			static public VertexElement[] VertexElements
			{
				get
				{
					VertexElement[] v = new VertexElement[] {
                                                                new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                                                                new VertexElement(0, 12, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0),
                                                                VertexElement.VertexDeclarationEnd
                                                            };
					return v;
				}
			} 

			public static VertexFormats Format = VertexFormats.Position | VertexFormats.Normal;
		};
		
		/// <summary>
		/// Stored only and bound to the effect on each Render, so set it before drawing.
		/// </summary>
		public Texture ReflectTexture
		{
			set
			{
				mReflectTexture = value;
			}
		}

		public CubeTexture CubeMap
		{
			set
			{
				mCubeMap = value;
			}
		}

		public float WaterHeight
		{
			get
			{
				return mParameters.WaterHeight;
			}
		}

		public float WaterWidth
		{
			get
			{
				return mParameters.Width * mParameters.WidthScale;
			}
		}
		public bool IsSunVisible
		{
			set
			{
				mIsSunVisible = value;
			}
		}
		public bool IsSunCenterBelowHorizon
		{
			set
			{
				mIsSunCenterBelowHorizon = value;
			}
		}
		public float SunPitch
		{
			set
			{
				mSunPitch = value;
			}
		}

		private WaterParameters mParameters = null;
		private string mWaterPath = null;

		#region Constructor
		public WaterRenderer(Framework framework, GameCamera camera, string waterPath)
			: base(framework)
		{
			mCamera = camera;
			mWaterPath = waterPath;
			mParameters = new WaterParameters(mWaterPath + @"Water.xml");
			mTotalTime = 0;
			// Reads hmap.data with row stride hmap.size, so size must be at least Width.
			HeightMap hmap = new HeightMap();
			hmap.LoadFromBitmap(mWaterPath + mParameters.WaveMap);
			mWaterMap = new float[mParameters.Width, mParameters.Width];
			for (int i=0;i<mParameters.Width;i++)
			{
				for (int j=0;j<mParameters.Width;j++)
				{
					// Stored transposed: mWaterMap[x, y] is the pixel in row y, column x, scaled
					// from 0..255 to 0..1.
					mWaterMap[j,i] = (float)hmap.data[i*hmap.size + j] / 255.0f;
				}
			}
			mNoise = new float[mParameters.Width, mParameters.Width, mParameters.Depth];
			mNoiseCube = new float[mParameters.Width, mParameters.Width, mParameters.Depth];
		}
		#endregion

		#region IRenderer
		protected override void OnCreateDevice(object sender, DeviceEventArgs e)
		{
			// By passing this call to DeviceUser.UseCreatedDevice we can get the device through the DeviceUser.Device
			// property, which will turn out to be exactly the same as e.Device. Later on we will need to call Activate
			// if we plan to use the device, which in the case of a client implementation of DeviceUser will be done in
			// OnResetDevice.
			UseCreatedDevice(e.Device);
		}

		protected override void OnResetDevice(object sender, DeviceEventArgs e)
		{
			// If we were creating any thread local resources that reside in the D3DPOOL_DEFAULT memory pool we would create
			// them here.
			mDevice = e.Device;
		}

		protected override void OnLostDevice(object sender, EventArgs e)
		{
			// If we were destroying thread local resources we created in OnResetDevice here we would do it.
		}

		/// <summary>
		/// Only the buffers and declaration made in UseCreatedDevice are disposed; the effect and
		/// wave texture come from the shared managers.
		/// </summary>
		protected override void OnDestroyDevice(object sender, EventArgs e)
		{
			if (mVertexBuffer != null)
			{
				mVertexBuffer.Dispose();
				mVertexBuffer = null;
			}
			if (mIndexBuffer != null)
			{
				mIndexBuffer.Dispose();
				mIndexBuffer = null;
			}
			if (mVertexDeclaration != null)
			{
				mVertexDeclaration.Dispose();
				mVertexDeclaration = null;
			}
		}

		/// <summary>
		/// Example: Width 64 gives 4096 vertices, 63 * 63 * 2 = 7938 triangles and 23814 indices.
		/// </summary>
		public override void UseCreatedDevice(Device device)
		{
			mDevice = device;

			// Width by Width vertices, two triangles per grid cell.
			mNrVertices = mParameters.Width * mParameters.Width;
			mNrFaces = (mParameters.Width - 1) * (mParameters.Width - 1) * 2;
			mNrIndices = mNrFaces * 3;
			mIndices = new int[mNrIndices];
			mVertices = new Vertex[mNrVertices];

			// The noise cube must exist before the first UpdateVertexBuffer reads it.
			GenerateNoise();
			CreateNoiseCube();

			// Both buffers use the managed pool, so they survive a device reset; the vertex data
			// stays all zero until the first UpdateVertexBuffer.
			CreateIndexBuffer();
			CreateVertexBuffer();
			mVertexDeclaration = new VertexDeclaration(mDevice, Vertex.VertexElements);

			ShaderFlags flags = ShaderFlags.None;
			mEffect = EffectManager.GetInstance(mFramework).CreateEffect(mDevice, "Water/Water.fx", null, flags);
			mWaveTexture = TextureManager.GetInstance(mFramework).LoadTexture(mDevice, mWaterPath + mParameters.WaveTexture);
		}
		#endregion
		#region Everything related to the water itself
		private void CreateVertexBuffer()
		{
			mVertexBuffer = new VertexBuffer(typeof(Vertex), mNrVertices, mDevice, Usage.None, VertexFormats.None, Pool.Managed);
			mVertexBuffer.SetData(mVertices, 0, LockFlags.None);
		}
		private void CreateIndexBuffer()
		{
			mIndexBuffer = new IndexBuffer(typeof(int), (mParameters.Width - 1) * (mParameters.Width - 1) * 6, mDevice, Usage.WriteOnly, Pool.Managed);
			int i = 0;
			for (int y=0;y<mParameters.Width - 1;y++)
			{
				for (int x=0;x<mParameters.Width - 1;x++)
				{
					// With vertex index x * Width + y, cell (x, y) becomes two triangles; with
					// Width 4, cell (0,0) yields 0,4,5 and 1,0,5.
					mIndices[i] = (x) * mParameters.Width + (y);
					mIndices[i+1] = (x+1) * mParameters.Width + (y);
					mIndices[i+2] = (x+1) * mParameters.Width + (y+1);
					mIndices[i+3] = (x) * mParameters.Width + (y+1);
					mIndices[i+4] = (x) * mParameters.Width + (y);
					mIndices[i+5] = (x+1) * mParameters.Width + (y+1);
					i +=6;
				}
			}
			mIndexBuffer.SetData(mIndices, 0, LockFlags.None);
		}
		private void GenerateNoise()
		{
			// Unseeded, so each run differs; values lie roughly between 0 and 1.
			Random rnd = new Random();
			for (int y=0;y<mParameters.Width;y++)
				for (int x=0;x<mParameters.Width;x++)
				{
					for (int z=0;z<mParameters.Depth;z++)
					{
						mNoise[y,x,z] = (float)rnd.Next() / (float)Int32.MaxValue; 
					}
				}
		}
		/// <summary>
		/// Blends eight samples: the integer cell and the one before it on each axis, weighting the
		/// integer cell by the fraction, with Z wrapping so slice 0 pairs with Depth - 1. Example:
		/// x = 3.25 gives 0.25 * noise[3] + 0.75 * noise[2]. The weights sum to 1.
		/// </summary>
		private float SmoothNoise(float x, float y, float z)
		{
			float fX = x - (int)x;
			float fY = y - (int)y;
			float fZ = z - (int)z;

			int iX = (int)x;
			int iY = (int)y;
			int iZ = ((int)z + mParameters.Depth) % (mParameters.Depth);

			int iZ1 = (iZ + mParameters.Depth - 1) % (mParameters.Depth); 

			int left;
			// Index 1 and index 0 both take 0 as the neighbor.
			if (iX > 1)
				left = iX - 1;
			else
				left = 0;

			int up;
			if (iY > 1)
				up = iY - 1;
			else
				up = 0;
			float value = 0;

			value += fX * fY * fZ * mNoise[iX, iY, iZ];
			value += fX * (1 - fY) * fZ * mNoise[iX, up, iZ];
			value += (1 - fX) * fY * fZ * mNoise[left, iY, iZ];
			value += (1 - fX) * (1 - fY) * fZ * mNoise[left, up, iZ];

			value += fX * fY * (1 - fZ) * mNoise[iX, iY, iZ1];
			value += fX * (1 - fY) * (1 - fZ) * mNoise[iX, up, iZ1];
			value += (1 - fX) * fY * (1 - fZ) * mNoise[left, iY, iZ1];
			value += (1 - fX) * (1 - fY) * (1 - fZ) * mNoise[left, up, iZ1];

			return value;
		}
		/// <summary>
		/// Sums octaves at size, size / 2, down to 1, each weighted by its size, then divides by
		/// the starting size; size 16 gives five octaves whose weights total 31.
		/// </summary>
		private float Turbulence(int x, int y, float z, float size)
		{
			float value = 0.0f, w = size;

			while(size >= 1.0f)
			{
				value += SmoothNoise(x / size, y / size, z / size) * size;
				size /= 2.0f;
			}

			return(value / w);
		}
		/// <summary>
		/// Mirrors each computed slice into Depth - i - 1, so slice Depth - 1 equals slice 0 and
		/// the animation loops without a jump.
		/// </summary>
		private void CreateNoiseCube()
		{
			for (int i=0; i<mParameters.Depth/2; i++)
			{
				for (int y=0; y<mParameters.Width; y++)
					for (int x=0; x<mParameters.Width; x++)
						mNoiseCube[x,y,mParameters.Depth-i-1] = mNoiseCube[x,y,i] = Turbulence(x,y,i,16) * 64.0f;
			}
		}
		/// <summary>
		/// The caller keeps intZ at most Depth - 2 so intZ + 1 stays in range.
		/// </summary>
		private float GetNoise(int x, int y, int intZ, float fractZ)
		{
			float N1 = mNoiseCube[x,y,intZ];
			float N2 = mNoiseCube[x,y,intZ+1];

			return N1 + fractZ * (N2 - N1);
		}
		public void UpdateVertexBuffer(float elapsedTime)
		{
			// Get the wave pattern for this point in time from texture
			int i = 0;
			// Example: t = 17.3 with Depth 8 gives intZ = 17 % 7 = 3 and fractZ 0.3, blending
			// slices 3 and 4.
			float t = mTotalTime * mParameters.WindSpeed;
			int intZ = (int)t;
			float fractZ = t - intZ;
			intZ = intZ%(mParameters.Depth - 1);

			// Centered on the origin: with Width 64 and WidthScale 4, zMax is 128 and positions
			// run from -128 to 124, 64 per row.
			int zMax = mParameters.Width * mParameters.WidthScale/2;
			int z = -zMax;
			int j=0;
			while(z<zMax)
			{
				int x = -zMax;
				int k=0;
				while(x<zMax)
				{
					float t1 = GetNoise(k, j, intZ, fractZ);

					mVertices[i].Position.X = x;
					mVertices[i].Position.Y = t1;
					mVertices[i].Position.Z = z;
					// Reset each frame because CalcVertexNormals adds onto it.
					mVertices[i].Normal.X = 0.0f;
					mVertices[i].Normal.Y = 1.0f;
					mVertices[i].Normal.Z = 0.0f;
					++i;
					x += mParameters.WidthScale;
					++k;
				}
				z += mParameters.WidthScale;
				++j;
			}
			// Normals come from the raw noise heights, before the blend below.
			CalcVertexNormals(mVertices);
			i=0;
			// The blend covers the whole grid, row by row as the vertices were laid out.
			for (int y=0;y<mParameters.Width;y++)
			{
				for (int x=0;x<mParameters.Width;x++)
				{
					float val = mWaterMap[x,y];
					// Example: noise 60 with weight 0.5 gives WaterHeight - 5; weight 0 gives
					// WaterHeight + noise / 6 - 20.
					float height = val * mParameters.WaterHeight + (1-val) * (mParameters.WaterHeight + mVertices[i].Position.Y/6.0f - 20.0f);
					mVertices[i].Position.Y = height;
					++i;
				}
			}
			// Update the vertex buffer
			mVertexBuffer.SetData(mVertices, 0, LockFlags.None);
		}
		/// <summary>
		/// Each triangle's unnormalized cross product is added to its three vertices, so larger
		/// triangles weigh more.
		/// </summary>
		private void CalcVertexNormals( Vertex[] verts) 
		{
			int i=0;
			Vector3 tmpNormal;
			while (i < mNrIndices) // triangle creation loop
			{
				Vector3 v = verts[(mIndices[i+1])].Position - verts[(mIndices[i])].Position;
				Vector3 w = verts[(mIndices[i+2])].Position - verts[(mIndices[i])].Position;
				tmpNormal = Vector3.Cross( v, w );
				verts[(mIndices[i])].Normal += tmpNormal;
				verts[(mIndices[i+1])].Normal += tmpNormal;
				verts[(mIndices[i+2])].Normal += tmpNormal;
				i+=3;
			}
			i=0;
			while ( i < mNrVertices ) 
			{
				verts[(i)].Normal.Normalize();
				i=i+1;
			}
		}
		/// <summary>
		/// Example: pitches 10 and 4 give a factor of 1/6; equal pitches make the float division
		/// give infinity.
		/// </summary>
		public void SetSunPitches(float sunInvisiblePitch, float sunCenterInvisiblePitch)
		{
			mSunInvisiblePitch = sunInvisiblePitch;
			mSunCenterInvisiblePitch = sunCenterInvisiblePitch;
			float Range = Math.Abs(mSunInvisiblePitch - mSunCenterInvisiblePitch);

			// the specularScale will be scaled from 0 to 1 over Range degrees;
			mSpecularScaleFactor = 1.0f / Range;
		}
		#endregion
		#region render and update
		public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
		{
			device.RenderState.CullMode = Cull.CounterClockwise;
			// Activate alpha blending
			device.RenderState.AlphaBlendEnable = true;
			device.RenderState.SourceBlend = Blend.SourceAlpha;
			device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

			UpdateVertexBuffer(elapsedTime);

			device.SetStreamSource(0, mVertexBuffer, 0);
			device.Indices = (mIndexBuffer);
			device.VertexDeclaration = (mVertexDeclaration);

			Matrix world = Matrix.Identity;
			Matrix matWorldViewProj = world * mCamera.ViewMatrix * mCamera.ProjectionMatrix;
			Vector4 lightDirection = new Vector4(dirLight.LightDirection.X, dirLight.LightDirection.Y, dirLight.LightDirection.Z, 0.0f);
			lightDirection.Normalize();
			Vector4 diffuseColor = new Vector4(mParameters.DiffuseR, mParameters.DiffuseG, mParameters.DiffuseB, 1);
			Vector4 eye = new Vector4(mCamera.EyeLocation.X, mCamera.EyeLocation.Y, mCamera.EyeLocation.Z, 0.0f);
			Vector4 windDirection = new Vector4(mParameters.WindDirectionX, mParameters.WindDirectionY, 0, 0);

			//clip to (0.5, -0.5) * w + 0.5w
			Matrix scaleBiasMat = Matrix.Scaling(0.5f,-0.5f, 0.5f); 
			// Maps clip-space x and y from -1..1 to texture coordinates 0..1 with Y flipped.
			scaleBiasMat.Multiply(Matrix.Translation(0.5f, 0.5f, 0.5f));

			Matrix matProjTex = mCamera.ViewMatrix * mCamera.ProjectionMatrix * scaleBiasMat;

			if (mIsSunVisible)
			{
				mEffect.Technique = "RenderWithSunReflection";
			}
			else
			{
				mEffect.Technique = "RenderWithoutSunReflection";
			}
			mEffect.SetValue("matWorldViewProj", matWorldViewProj);
			mEffect.SetValue("matWorld", world);
			mEffect.SetValue("lightDir", -lightDirection);
			mEffect.SetValue("eyePt", eye);
			mEffect.SetValue("diffuseColor", diffuseColor);
			mEffect.SetValue("waterTexture", mReflectTexture);
			mEffect.SetValue("waveTexture", mWaveTexture);
			mEffect.SetValue("cubeMap", mCubeMap);
			mEffect.SetValue("matProjTex", matProjTex);
			mEffect.SetValue("time", mTotalTime * mParameters.WindSpeed);
			mEffect.SetValue("waveScale", mParameters.WavesScale);
			mEffect.SetValue("specularExponent", (float)mParameters.SpecularExponent);
			mEffect.SetValue("distortionBigWaves", mParameters.DistortionBigWaves);
			mEffect.SetValue("distortionSmallWaves", mParameters.DistortionSmallWaves);
			mEffect.SetValue("windDirection", windDirection);
			mEffect.SetValue("waterHeight", mParameters.WaterHeight);
			mEffect.SetValue("lightColor", dirLight.LightColor);
			mEffect.SetValue("specularScale", mSpecularScale);
			int passes = mEffect.Begin(FX.None);
			for(int i = 0; i < passes; i++)
			{
				mEffect.BeginPass(i);
				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNrVertices, 0, mNrFaces);
				mEffect.EndPass();
			}
			mEffect.End();
			device.RenderState.AlphaBlendEnable = false;

			// The count is for one pass, not multiplied by the number of passes.
			return mNrFaces;
		}
		public void Update(float elapsedTime, ViewFrustum frustum)
		{
			// Example: pitches 10 and 4 with sun pitch 7 give |7 - 10| / 6 = 0.5.
			if (mIsSunVisible && mIsSunCenterBelowHorizon)
				mSpecularScale = Math.Abs(mSunPitch - mSunInvisiblePitch) * mSpecularScaleFactor;
			else if (!mIsSunVisible)
				mSpecularScale = 0.0f;
			else
				mSpecularScale = 1.0f;

			mTotalTime += elapsedTime;
		}
		#endregion
	}
}
