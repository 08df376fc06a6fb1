// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// Resources: textures, surfaces, vertex and index buffers, vertex declarations, render-to-surface
// helpers and the texture loader. They keep their sizes and data; nothing is uploaded or drawn.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
		public Format Format;
		public Pool Pool;
		public Usage Usage;
	}

	public abstract class Resource : IDisposable
	{
		private readonly Device mDevice;
		private bool mDisposed;

		protected Resource(Device device)
		{
			mDevice = device;
		}

		public Device Device { get { return mDevice; } }

		public bool Disposed { get { return mDisposed; } }

		public virtual void Dispose()
		{
			// Only marks the resource as disposed; no device memory exists to free, unlike a
			// Direct3D resource, which releases its video or system memory here.
			mDisposed = true;
		}
	}

	/// <summary>A surface: the device's back buffer, a texture level or a cube face.</summary>
	public class Surface : Resource
	{
		private SurfaceDescription mDescription;

		internal Surface(Device device, SurfaceDescription description)
			: base(device)
		{
			mDescription = description;
		}

		public SurfaceDescription Description { get { return mDescription; } }

		internal void SetDescription(SurfaceDescription description)
		{
			mDescription = description;
		}
	}

	public abstract class BaseTexture : Resource
	{
		private readonly int mLevelCount;

		protected BaseTexture(Device device, int levels)
			: base(device)
		{
			mLevelCount = levels;
		}

		public int LevelCount { get { return mLevelCount; } }

		/// <summary>Levels 0 means a full mip chain down to 1x1.</summary>
		internal static int CountLevels(int levels, int width, int height)
		{
			if (levels > 0)
				return levels;
			int n = 1;
			while (width > 1 || height > 1)
			{
				width = Math.Max(1, width / 2);
				height = Math.Max(1, height / 2);
				n++;
			}
			return n;
		}
	}

	public class Texture : BaseTexture
	{
		private readonly SurfaceDescription mDescription;
		private readonly Surface[] mSurfaces;

		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
			: base(device, CountLevels(numLevels, width, height))
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("A texture needs a positive width and height.");
			mDescription.Width = width;
			mDescription.Height = height;
			mDescription.Format = format;
			mDescription.Pool = pool;
			mDescription.Usage = usage;
			mSurfaces = new Surface[LevelCount];
		}

		public SurfaceDescription GetLevelDescription(int level)
		{
			if (level < 0 || level >= LevelCount)
				throw new ArgumentOutOfRangeException("level");
			SurfaceDescription desc = mDescription;
			desc.Width = Math.Max(1, desc.Width >> level);
			desc.Height = Math.Max(1, desc.Height >> level);
			return desc;
		}

		public Surface GetSurfaceLevel(int level)
		{
			SurfaceDescription desc = GetLevelDescription(level);
			if (mSurfaces[level] == null || mSurfaces[level].Disposed)
				mSurfaces[level] = new Surface(Device, desc);
			return mSurfaces[level];
		}
	}

	public class CubeTexture : BaseTexture
	{
		private readonly SurfaceDescription mDescription;
		private readonly Surface[] mFaces = new Surface[6];

		public CubeTexture(Device device, int edgeLength, int levels, Usage usage, Format format, Pool pool)
			: base(device, CountLevels(levels, edgeLength, edgeLength))
		{
			if (edgeLength <= 0)
				throw new ArgumentException("A cube texture needs a positive edge length.");
			mDescription.Width = edgeLength;
			mDescription.Height = edgeLength;
			mDescription.Format = format;
			mDescription.Pool = pool;
			mDescription.Usage = usage;
		}

		/// <summary>The top-level surface of one face.</summary>
		internal Surface GetFace(CubeMapFace face)
		{
			int i = (int)face;
			if (mFaces[i] == null)
				mFaces[i] = new Surface(Device, mDescription);
			return mFaces[i];
		}
	}

	/// <summary>Loads images with System.Drawing; the texture gets the image's size (or the one asked for).</summary>
	public static class TextureLoader
	{
		public static Texture FromFile(Device device, string srcFile)
		{
			return FromFile(device, srcFile, 0, 0, 0, Usage.None, Format.Unknown, Pool.Managed, Filter.Triangle | Filter.Dither,
				Filter.Box, 0);
		}

		public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage,
			Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			if (srcFile == null)
				throw new ArgumentNullException("srcFile");
			if (!File.Exists(srcFile))
				throw new FileNotFoundException("Texture file not found: " + srcFile, srcFile);
			int w, h;
			using (Bitmap image = new Bitmap(srcFile))
			{
				w = image.Width;
				h = image.Height;
			}
			if (width > 0)
				w = width;
			if (height > 0)
				h = height;
			// No pixels are read into the texture, and Format.Unknown always becomes A8R8G8B8,
			// whereas D3DX takes the format from the file; the filter, mipFilter and colorKey
			// arguments are ignored, and the image's size is used as it is, without the
			// power-of-two rounding D3DX applies by default.
			return new Texture(device, w, h, mipLevels, usage, format == Format.Unknown ? Format.A8R8G8B8 : format, pool);
		}
	}

	public class VertexBuffer : Resource
	{
		private readonly byte[] mData;

#pragma warning disable 67
		/// <summary>Raised when the buffer's contents must be (re)filled; callers subscribe, nothing raises it here.</summary>
		public event EventHandler Created;
#pragma warning restore 67

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
			: this(device, Marshal.SizeOf(typeVertexType) * numVerts, usage, vertexFormat, pool)
		{
		}

		public VertexBuffer(Device device, int sizeOfBufferInBytes, Usage usage, VertexFormats vertexFormat, Pool pool)
			: base(device)
		{
			if (sizeOfBufferInBytes < 0)
				throw new ArgumentOutOfRangeException("sizeOfBufferInBytes");
			mData = new byte[sizeOfBufferInBytes];
			Usage = usage;
			VertexFormat = vertexFormat;
			Pool = pool;
		}

		public Usage Usage { get; private set; }
		public VertexFormats VertexFormat { get; private set; }
		public Pool Pool { get; private set; }

		/// <summary>Copies an array of vertices (or one vertex) into the buffer at the byte offset.</summary>
		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			BufferData.Copy(data, mData, lockAtOffset);
		}

		/// <summary>Size 0 locks from the offset to the end; the stream writes into the buffer itself.</summary>
		public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags)
		{
			return BufferData.Lock(mData, offsetToLock, sizeToLock, flags);
		}

		public void Unlock()
		{
		}
	}

	public class IndexBuffer : Resource
	{
		private readonly byte[] mData;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
			: base(device)
		{
			if (typeIndexType != typeof(int) && typeIndexType != typeof(short) && typeIndexType != typeof(uint)
				&& typeIndexType != typeof(ushort))
				throw new ArgumentException("Indices are 16 or 32 bit integers.", "typeIndexType");
			mData = new byte[Marshal.SizeOf(typeIndexType) * numberIndices];
			Usage = usage;
			Pool = pool;
		}

		public Usage Usage { get; private set; }
		public Pool Pool { get; private set; }

		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			BufferData.Copy(data, mData, lockAtOffset);
		}
	}

	internal static class BufferData
	{
		internal static void Copy(object data, byte[] target, int offset)
		{
			byte[] bytes = GraphicsStream.ToBytes(data);
			if (offset < 0 || offset + bytes.Length > target.Length)
				throw new ArgumentOutOfRangeException("data", "The data does not fit into the buffer.");
			Buffer.BlockCopy(bytes, 0, target, offset, bytes.Length);
		}

		internal static GraphicsStream Lock(byte[] data, int offset, int size, LockFlags flags)
		{
			if (offset < 0 || offset > data.Length)
				throw new ArgumentOutOfRangeException("offsetToLock");
			if (size == 0)
				size = data.Length - offset;
			return new GraphicsStream(data, offset, size, true, (flags & LockFlags.ReadOnly) == 0);
		}
	}

	public struct VertexElement
	{
		public short Stream;
		public short Offset;
		public DeclarationType DeclarationType;
		public DeclarationMethod DeclarationMethod;
		public DeclarationUsage DeclarationUsage;
		public byte UsageIndex;

		public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod,
			DeclarationUsage declUsage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			DeclarationType = declType;
			DeclarationMethod = declMethod;
			DeclarationUsage = declUsage;
			UsageIndex = usageIndex;
		}

		/// <summary>Ends an element array (stream 0xFF, type Unused).</summary>
		public static readonly VertexElement VertexDeclarationEnd =
			new VertexElement(0xFF, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.Position, 0);
	}

	public class VertexDeclaration : Resource
	{
		public VertexDeclaration(Device device, VertexElement[] elements)
			: base(device)
		{
			if (elements == null || elements.Length == 0)
				throw new ArgumentException("A declaration needs its elements.", "elements");
			VertexElement last = elements[elements.Length - 1];
			if (last.Stream != 0xFF || last.DeclarationType != DeclarationType.Unused)
				throw new ArgumentException("The element array must end with VertexElement.VertexDeclarationEnd.", "elements");
		}
	}

	/// <summary>Renders into a surface: between BeginScene and EndScene the surface is the device's render target.</summary>
	public class RenderToSurface : IDisposable
	{
		private readonly Device mDevice;
		private Surface mSavedTarget;

		public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthStencilFormat)
		{
			mDevice = device;
			Width = width;
			Height = height;
			Format = format;
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public Format Format { get; private set; }

		public void BeginScene(Surface surface)
		{
			if (surface == null)
				throw new ArgumentNullException("surface");
			mSavedTarget = mDevice.GetRenderTarget(0);
			// Only the render target is swapped here, whereas D3DX also begins a device scene and
			// sets its own viewport and depth-stencil surface; the depthStencil arguments given to
			// the constructor are ignored.
			mDevice.SetRenderTarget(0, surface);
		}

		public void EndScene(Filter mipFilter)
		{
			// The mipFilter is ignored, while D3DX uses it to fill the surface's lower mip levels
			// when the scene ends.
			if (mSavedTarget != null)
				mDevice.SetRenderTarget(0, mSavedTarget);
			mSavedTarget = null;
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Renders the six faces of a cube texture: Face makes that face the device's render target.</summary>
	public class RenderToEnvironmentMap : IDisposable
	{
		private readonly Device mDevice;
		private CubeTexture mCube;
		private Surface mSavedTarget;

		public RenderToEnvironmentMap(Device device, int size, int mipLevels, Format format, bool depthStencil,
			DepthFormat depthStencilFormat)
		{
			mDevice = device;
			Size = size;
			Format = format;
		}

		public int Size { get; private set; }
		public Format Format { get; private set; }

		public void BeginCube(CubeTexture cubeTexture)
		{
			if (cubeTexture == null)
				throw new ArgumentNullException("cubeTexture");
			mCube = cubeTexture;
			mSavedTarget = mDevice.GetRenderTarget(0);
		}

		public void Face(CubeMapFace face, Filter mipFilter)
		{
			if (mCube == null)
				throw new InvalidOperationException("Face called outside BeginCube/End.");
			// Only the face's top level becomes the target, and mipFilter is ignored, while D3DX
			// also ends and begins a scene around each face and filters the face's mip levels.
			mDevice.SetRenderTarget(0, mCube.GetFace(face));
		}

		public void End(Filter mipFilter)
		{
			if (mSavedTarget != null)
				mDevice.SetRenderTarget(0, mSavedTarget);
			mSavedTarget = null;
			mCube = null;
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
		}
	}

	public static class CustomVertex
	{
		/// <summary>A vertex already in screen pixels (x, y, z, rhw) with a diffuse colour.</summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct TransformedColored
		{
			public float X;
			public float Y;
			public float Z;
			public float Rhw;
			public int Color;

			public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Diffuse;
		}
	}
}
