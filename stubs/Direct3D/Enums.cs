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
		Software = 3,
		NullReference = 4,
	}

	[Flags]
	public enum CreateFlags
	{
		FpuPreserve = 0x02,
		MultiThreaded = 0x04,
		PureDevice = 0x10,
		SoftwareVertexProcessing = 0x20,
		HardwareVertexProcessing = 0x40,
		MixedVertexProcessing = 0x80,
	}

	public enum SwapEffect
	{
		Discard = 1,
		Flip = 2,
		Copy = 3,
	}

	public enum PresentInterval
	{
		Default = 0,
		One = 1,
		Two = 2,
		Three = 4,
		Four = 8,
		Immediate = unchecked((int)0x80000000),
	}

	public enum BackBufferType
	{
		Mono = 0,
		Left = 1,
		Right = 2,
	}

	public enum Format
	{
		Unknown = 0,
		R8G8B8 = 20,
		A8R8G8B8 = 21,
		X8R8G8B8 = 22,
		R5G6B5 = 23,
		X1R5G5B5 = 24,
		A1R5G5B5 = 25,
		A4R4G4B4 = 26,
		A8 = 28,
		A2R10G10B10 = 35,
		A8B8G8R8 = 32,
		G16R16 = 34,
		A16B16G16R16 = 36,
		L8 = 50,
		D32 = 71,
		D24S8 = 75,
		D24X8 = 77,
		D16 = 80,
		Dxt1 = 0x31545844,
		Dxt3 = 0x33545844,
		Dxt5 = 0x35545844,
		R16F = 111,
		G16R16F = 112,
		A16B16G16R16F = 113,
		R32F = 114,
		G32R32F = 115,
		A32B32G32R32F = 116,
	}

	public enum DepthFormat
	{
		Unknown = 0,
		D32 = 71,
		D24S8 = 75,
		D24X8 = 77,
		D16 = 80,
	}

	public enum Pool
	{
		Default = 0,
		Managed = 1,
		SystemMemory = 2,
		Scratch = 3,
	}

	[Flags]
	public enum Usage
	{
		None = 0,
		RenderTarget = 0x01,
		DepthStencil = 0x02,
		WriteOnly = 0x08,
		SoftwareProcessing = 0x10,
		DoNotClip = 0x20,
		Points = 0x40,
		Dynamic = 0x200,
		AutoGenerateMipMap = 0x400,
	}

	[Flags]
	public enum LockFlags
	{
		None = 0,
		ReadOnly = 0x10,
		NoSystemLock = 0x800,
		NoOverwrite = 0x1000,
		Discard = 0x2000,
		DoNotWait = 0x4000,
		NoDirtyUpdate = 0x8000,
	}

	[Flags]
	public enum ClearFlags
	{
		Target = 1,
		ZBuffer = 2,
		Stencil = 4,
	}

	public enum PrimitiveType
	{
		PointList = 1,
		LineList = 2,
		LineStrip = 3,
		TriangleList = 4,
		TriangleStrip = 5,
		TriangleFan = 6,
	}

	public enum Cull
	{
		None = 1,
		Clockwise = 2,
		CounterClockwise = 3,
	}

	public enum Blend
	{
		Zero = 1,
		One = 2,
		SourceColor = 3,
		InvSourceColor = 4,
		SourceAlpha = 5,
		InvSourceAlpha = 6,
		DestinationAlpha = 7,
		InvDestinationAlpha = 8,
		DestinationColor = 9,
		InvDestinationColor = 10,
		SourceAlphaSat = 11,
		BlendFactor = 14,
		InvBlendFactor = 15,
	}

	public enum Compare
	{
		Never = 1,
		Less = 2,
		Equal = 3,
		LessEqual = 4,
		Greater = 5,
		NotEqual = 6,
		GreaterEqual = 7,
		Always = 8,
	}

	public enum FillMode
	{
		Point = 1,
		WireFrame = 2,
		Solid = 3,
	}

	/// <summary>D3DXSHADER flags.</summary>
	[Flags]
	public enum ShaderFlags
	{
		None = 0,
		Debug = 0x01,
		SkipValidation = 0x02,
		SkipOptimization = 0x04,
		PackMatrixRowMajor = 0x08,
		PackMatrixColumnMajor = 0x10,
		PartialPrecision = 0x20,
		NoPreShader = 0x100,
		AvoidFlowControl = 0x200,
		PreferFlowControl = 0x400,
	}

	/// <summary>Flags of Effect.Begin.</summary>
	[Flags]
	public enum FX
	{
		None = 0,
		DoNotSaveState = 1,
		DoNotSaveShaderState = 2,
		DoNotSaveSamplerState = 4,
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
		PositionBlend1 = 0x006,
		PositionBlend2 = 0x008,
		PositionBlend3 = 0x00A,
		PositionBlend4 = 0x00C,
		PositionBlend5 = 0x00E,
		PositionMask = 0x400E,
		Normal = 0x010,
		PointSize = 0x020,
		Diffuse = 0x040,
		Specular = 0x080,
		Texture0 = 0x000,
		Texture1 = 0x100,
		Texture2 = 0x200,
		Texture3 = 0x300,
		Texture4 = 0x400,
		Texture5 = 0x500,
		Texture6 = 0x600,
		Texture7 = 0x700,
		Texture8 = 0x800,
		TextureCountMask = 0xF00,
		TextureCountShift = 8,
	}

	public enum DeclarationType
	{
		Float1 = 0,
		Float2 = 1,
		Float3 = 2,
		Float4 = 3,
		Color = 4,
		Ubyte4 = 5,
		Short2 = 6,
		Short4 = 7,
		Ubyte4N = 8,
		Short2N = 9,
		Short4N = 10,
		UShort2N = 11,
		UShort4N = 12,
		UDec3 = 13,
		Dec3N = 14,
		Float16Two = 15,
		Float16Four = 16,
		Unused = 17,
	}

	public enum DeclarationMethod
	{
		Default = 0,
		PartialU = 1,
		PartialV = 2,
		CrossUV = 3,
		UV = 4,
		LookUp = 5,
		LookUpPresampled = 6,
	}

	public enum DeclarationUsage
	{
		Position = 0,
		BlendWeight = 1,
		BlendIndices = 2,
		Normal = 3,
		PointSize = 4,
		TextureCoordinate = 5,
		Tangent = 6,
		BiNormal = 7,
		TessellateFactor = 8,
		PositionTransformed = 9,
		Color = 10,
		Fog = 11,
		Depth = 12,
		Sample = 13,
	}

	/// <summary>D3DX filter flags (texture loading, render-to-surface mip filters).</summary>
	[Flags]
	public enum Filter
	{
		None = 1,
		Point = 2,
		Linear = 3,
		Triangle = 4,
		Box = 5,
		MirrorU = 0x10000,
		MirrorV = 0x20000,
		MirrorW = 0x40000,
		Mirror = 0x70000,
		Dither = 0x80000,
	}

	[Flags]
	public enum MeshFlags
	{
		None = 0,
		Use32Bit = 0x001,
		Dynamic = 0x880,
		WriteOnly = 0x440,
		SystemMemory = 0x110,
		Managed = 0x220,
	}

	public enum FontWeight
	{
		DoNotCare = 0,
		Thin = 100,
		ExtraLight = 200,
		Light = 300,
		Normal = 400,
		Medium = 500,
		SemiBold = 600,
		Bold = 700,
		ExtraBold = 800,
		Heavy = 900,
	}

	public enum CharacterSet
	{
		Ansi = 0,
		Default = 1,
		Symbol = 2,
		ShiftJIS = 128,
		Hangul = 129,
		GB2312 = 134,
		ChineseBig5 = 136,
		Oem = 255,
		Johab = 130,
		Hebrew = 177,
		Arabic = 178,
		Greek = 161,
		Turkish = 162,
		Vietnamese = 163,
		Thai = 222,
		EastEurope = 238,
		Russian = 204,
		Mac = 77,
		Baltic = 186,
	}

	public enum Precision
	{
		Default = 0,
		String = 1,
		Character = 2,
		Stroke = 3,
		TrueType = 4,
		Device = 5,
		Raster = 6,
		TrueTypeOnly = 7,
		Outline = 8,
	}

	public enum FontQuality
	{
		Default = 0,
		Draft = 1,
		Proof = 2,
		NonAntiAliased = 3,
		AntiAliased = 4,
		ClearType = 5,
		ClearTypeNatural = 6,
	}

	[Flags]
	public enum PitchAndFamily
	{
		DefaultPitch = 0,
		FixedPitch = 1,
		VariablePitch = 2,
		Mono = 8,
		FamilyDoNotCare = 0,
		FamilyRoman = 0x10,
		FamilySwiss = 0x20,
		FamilyModern = 0x30,
		FamilyScript = 0x40,
		FamilyDecorative = 0x50,
	}

	/// <summary>DrawText format flags (the Win32 DT_ values).</summary>
	[Flags]
	public enum DrawTextFormat
	{
		None = 0,
		Top = 0,
		Left = 0,
		Center = 0x001,
		Right = 0x002,
		VerticalCenter = 0x004,
		Bottom = 0x008,
		WordBreak = 0x010,
		SingleLine = 0x020,
		ExpandTabs = 0x040,
		NoClip = 0x100,
		CalculateRect = 0x400,
		NoPrefix = 0x800,
		RtlReading = 0x20000,
	}

	[Flags]
	public enum SpriteFlags
	{
		None = 0,
		DoNotSaveState = 0x01,
		DoNotModifyRenderState = 0x02,
		ObjectSpace = 0x04,
		Billboard = 0x08,
		AlphaBlend = 0x10,
		SortTexture = 0x20,
		SortDepthFrontToBack = 0x40,
		SortDepthBackToFront = 0x80,
	}
}
