// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// The Device keeps its states and bound resources and draws nothing, with one exception: its back
// buffer is a System.Drawing bitmap the size of the window, which Clear(Target) fills with the colour
// (and Font.DrawText writes text into) while the back buffer is the current render target.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect = SwapEffect.Discard;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public Format BackBufferFormat = Format.Unknown;
		public int BackBufferCount = 1;
		public bool EnableAutoDepthStencil;
		public DepthFormat AutoDepthStencilFormat = DepthFormat.Unknown;
		public PresentInterval PresentationInterval = PresentInterval.Default;

		public PresentParameters()
		{
		}

		public PresentParameters(PresentParameters other)
		{
			Windowed = other.Windowed;
			SwapEffect = other.SwapEffect;
			BackBufferWidth = other.BackBufferWidth;
			BackBufferHeight = other.BackBufferHeight;
			BackBufferFormat = other.BackBufferFormat;
			BackBufferCount = other.BackBufferCount;
			EnableAutoDepthStencil = other.EnableAutoDepthStencil;
			AutoDepthStencilFormat = other.AutoDepthStencilFormat;
			PresentationInterval = other.PresentationInterval;
		}
	}

	/// <summary>The device capability flags the callers test.</summary>
	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight;
		public bool SupportsPureDevice;
	}

	public struct Caps
	{
		public DeviceType DeviceType;
		public int AdapterOrdinal;
		public DeviceCaps DeviceCaps;
		public Version VertexShaderVersion;
		public Version PixelShaderVersion;
	}

	public static class Manager
	{
		/// <summary>Describes a capable hardware device (shader model 3, hardware T&amp;L, pure device).</summary>
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			Caps caps = new Caps();
			caps.DeviceType = deviceType;
			caps.AdapterOrdinal = adapter;
			caps.DeviceCaps.SupportsHardwareTransformAndLight = true;
			caps.DeviceCaps.SupportsPureDevice = true;
			caps.VertexShaderVersion = new Version(3, 0);
			caps.PixelShaderVersion = new Version(3, 0);
			return caps;
		}
	}

	/// <summary>Device.RenderState: the render states the callers set; they are only kept.</summary>
	public class RenderStates
	{
		public bool AlphaBlendEnable;
		public Blend SourceBlend = Blend.One;
		public Blend DestinationBlend = Blend.Zero;
		public Cull CullMode = Cull.CounterClockwise;
		public bool ZBufferWriteEnable = true;
		public bool Lighting = true;
		public bool PointSpriteEnable;
		public bool PointScaleEnable;
		public float PointSize = 1.0f;
		public float PointSizeMin;
		public float PointScaleA = 1.0f;
		public float PointScaleB;
		public float PointScaleC;
	}

	/// <summary>Device.Transform: the fixed-function matrices; they are only kept.</summary>
	public class Transforms
	{
		public Matrix World = Matrix.Identity;
		public Matrix View = Matrix.Identity;
		public Matrix Projection = Matrix.Identity;
	}

	public class Device : IDisposable
	{
		private readonly Control mRenderWindow;
		private Bitmap mBackBufferBitmap;
		private readonly Surface mBackBuffer;
		private Surface mRenderTarget;
		private readonly RenderStates mRenderState = new RenderStates();
		private readonly Transforms mTransform = new Transforms();
		private readonly VertexBuffer[] mStreams = new VertexBuffer[16];
		private readonly BaseTexture[] mTextures = new BaseTexture[16];
		private bool mDisposed;

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags,
			params PresentParameters[] presentationParameters)
		{
			if (presentationParameters == null || presentationParameters.Length == 0 || presentationParameters[0] == null)
				throw new ArgumentException("No presentation parameters.", "presentationParameters");
			mRenderWindow = renderWindow;
			BehaviorFlags = behaviorFlags;
			mBackBuffer = new Surface(this, new SurfaceDescription());
			CreateBackBuffer(presentationParameters[0]);
			mRenderTarget = mBackBuffer;
		}

		private void CreateBackBuffer(PresentParameters pp)
		{
			PresentParameters own = new PresentParameters(pp);
			// A zero size means the size of the window's client area, as with a windowed D3D device.
			if (own.BackBufferWidth <= 0)
				own.BackBufferWidth = mRenderWindow != null && mRenderWindow.ClientSize.Width > 0 ? mRenderWindow.ClientSize.Width : 1;
			if (own.BackBufferHeight <= 0)
				own.BackBufferHeight = mRenderWindow != null && mRenderWindow.ClientSize.Height > 0 ? mRenderWindow.ClientSize.Height : 1;
			if (own.BackBufferFormat == Format.Unknown)
				own.BackBufferFormat = Format.X8R8G8B8;
			// The caller sees the sizes the device settled on, as D3D writes them back.
			pp.BackBufferWidth = own.BackBufferWidth;
			pp.BackBufferHeight = own.BackBufferHeight;
			pp.BackBufferFormat = own.BackBufferFormat;

			Bitmap old = mBackBufferBitmap;
			mBackBufferBitmap = new Bitmap(own.BackBufferWidth, own.BackBufferHeight);
			using (Graphics g = Graphics.FromImage(mBackBufferBitmap))
				g.Clear(Color.Black);
			if (old != null)
				old.Dispose();

			SurfaceDescription desc = new SurfaceDescription();
			desc.Width = own.BackBufferWidth;
			desc.Height = own.BackBufferHeight;
			desc.Format = own.BackBufferFormat;
			desc.Pool = Pool.Default;
			desc.Usage = Usage.RenderTarget;
			mBackBuffer.SetDescription(desc);
		}

		public CreateFlags BehaviorFlags { get; private set; }

		/// <summary>The back buffer: a bitmap of BackBufferWidth x BackBufferHeight.</summary>
		public Bitmap BackBufferBitmap { get { return mBackBufferBitmap; } }

		public RenderStates RenderState { get { return mRenderState; } }

		public Transforms Transform { get { return mTransform; } }

		/// <summary>Recreates the back buffer with the new size; the back buffer becomes the render target.</summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
			if (presentationParameters == null || presentationParameters.Length == 0 || presentationParameters[0] == null)
				throw new ArgumentException("No presentation parameters.", "presentationParameters");
			CreateBackBuffer(presentationParameters[0]);
			mRenderTarget = mBackBuffer;
		}

		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
		{
			return mBackBuffer;
		}

		/// <summary>Does nothing: the framework paints BackBufferBitmap into the window.</summary>
		public void Present()
		{
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			if ((flags & ClearFlags.Target) != 0 && mRenderTarget == mBackBuffer && mBackBufferBitmap != null)
			{
				// The back buffer has no alpha channel to show: the window gets the colour opaque.
				using (Graphics g = Graphics.FromImage(mBackBufferBitmap))
					g.Clear(Color.FromArgb(255, color));
			}
		}

		/// <summary>True when drawing goes to the back buffer bitmap (Font.DrawText checks it).</summary>
		internal bool IsBackBufferTarget { get { return mRenderTarget == mBackBuffer; } }

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public Surface GetRenderTarget(int renderTargetIndex)
		{
			return renderTargetIndex == 0 ? mRenderTarget : null;
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget)
		{
			if (renderTargetIndex == 0)
			{
				if (renderTarget == null)
					throw new ArgumentNullException("renderTarget", "Render target 0 cannot be null.");
				mRenderTarget = renderTarget;
			}
		}

		public IndexBuffer Indices { get; set; }

		public VertexDeclaration VertexDeclaration { get; set; }

		public VertexFormats VertexFormat { get; set; }

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
			mStreams[streamNumber] = streamData;
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride)
		{
			mStreams[streamNumber] = streamData;
		}

		public void SetTexture(int stage, BaseTexture texture)
		{
			mTextures[stage] = texture;
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
			int numVertices, int startIndex, int primCount)
		{
		}

		public void Dispose()
		{
			if (mDisposed)
				return;
			mDisposed = true;
			if (mBackBufferBitmap != null)
			{
				mBackBufferBitmap.Dispose();
				mBackBufferBitmap = null;
			}
		}
	}
}
