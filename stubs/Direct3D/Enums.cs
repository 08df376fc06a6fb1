// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// The enumerations the callers name. Values follow the native D3D9/D3DX constants where the code
// could depend on them (flags are combined and tested, FontParameters casts integers read from XML).
using System;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType
	{
		Hardware = 1,
		Reference = 2,
	}

	[Flags]
	public enum CreateFlags
	{
		PureDevice = 0x10,
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40,
	}

	public enum SwapEffect
	{
		Discard = 1,
	}

	public enum PresentInterval
	{
		Default = 0,
		Immediate = unchecked((int)0x80000000),
	}

	public enum BackBufferType
	{
		Mono = 0,
	}

	public enum Format
	{
		Unknown = 0,
		A8R8G8B8 = 21,
		X8R8G8B8 = 22,
		A16B16G16R16F = 113,
		R32F = 114,
	}

	public enum DepthFormat
	{
		Unknown = 0,
		D24S8 = 75,
		D16 = 80,
	}

	public enum Pool
	{
		Default = 0,
		Managed = 1,
	}

	[Flags]
	public enum Usage
	{
		None = 0,
		RenderTarget = 0x01,
		WriteOnly = 0x08,
		Points = 0x40,
	}

	[Flags]
	public enum LockFlags
	{
		None = 0,
		ReadOnly = 0x10,
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1,
		ZBuffer = 2,
	}

	public enum PrimitiveType
	{
		PointList = 1,
		TriangleList = 4,
		TriangleStrip = 5,
	}

	public enum Cull
	{
		Clockwise = 2,
		CounterClockwise = 3,
	}

	public enum Blend
	{
		Zero = 1,
		One = 2,
		SourceAlpha = 5,
		InvSourceAlpha = 6,
	}

	/// <summary>D3DXSHADER flags.</summary>
	[Flags]
	public enum ShaderFlags
	{
		None = 0,
	}

	/// <summary>Flags of Effect.Begin.</summary>
	[Flags]
	public enum FX
	{
		None = 0,
	}

	public enum CubeMapFace
	{
		PositiveX = 0,
		NegativeX = 1,
		PositiveY = 2,
		NegativeY = 3,
		PositiveZ = 4,
		NegativeZ = 5,
	}

	/// <summary>Flexible vertex format bits (D3DFVF).</summary>
	[Flags]
	public enum VertexFormats
	{
		None = 0,
		Position = 0x002,
		Transformed = 0x004,
		Normal = 0x010,
		Diffuse = 0x040,
		Texture0 = 0x000,
		Texture1 = 0x100,
	}

	public enum DeclarationType
	{
		Float2 = 1,
		Float3 = 2,
		Float4 = 3,
		Unused = 17,
	}

	public enum DeclarationMethod
	{
		Default = 0,
	}

	public enum DeclarationUsage
	{
		Position = 0,
		Normal = 3,
		TextureCoordinate = 5,
	}

	/// <summary>D3DX filter flags (texture loading, render-to-surface mip filters).</summary>
	[Flags]
	public enum Filter
	{
		None = 1,
		Triangle = 4,
		Box = 5,
		Dither = 0x80000,
	}

	[Flags]
	public enum MeshFlags
	{
		Managed = 0x220,
	}

	public enum FontWeight
	{
		Normal = 400,
		SemiBold = 600,
	}

	public enum CharacterSet
	{
		Default = 1,
	}

	public enum Precision
	{
		Default = 0,
	}

	public enum FontQuality
	{
		Default = 0,
		Draft = 1,
		NonAntiAliased = 3,
	}

	[Flags]
	public enum PitchAndFamily
	{
		DefaultPitch = 0,
		FamilyDoNotCare = 0,
	}

	/// <summary>DrawText format flags (the Win32 DT_ values).</summary>
	[Flags]
	public enum DrawTextFormat
	{
		Center = 0x001,
		Right = 0x002,
		VerticalCenter = 0x004,
		Bottom = 0x008,
		WordBreak = 0x010,
		NoClip = 0x100,
		CalculateRect = 0x400,
		NoPrefix = 0x800,
	}
}
