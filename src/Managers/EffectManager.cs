using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia.Managers
{
	/// <summary>
	/// Creates effects from the shader folder. Every call compiles a new effect, so shader values
	/// set on one never leak into another; the caller owns it.
	/// </summary>
	public class EffectManager
	{
		private const string cShaderPath = "Data/Shaders/";

		private static EffectManager mInstance = null;

		private Framework mFramework = null;

		private EffectManager(Framework framework)
		{
			mFramework = framework;
		}

		public static EffectManager GetInstance(Framework framework)
		{
			if (mInstance == null)
				mInstance = new EffectManager(framework);
			return mInstance;
		}

		/// <summary>
		/// file is relative to Data/Shaders/, e.g. "Terrain/Terrain.fx". macros may be null.
		/// </summary>
		public Effect CreateEffect(Device device, string file, Macro[] macros, ShaderFlags flags)
		{
			return Effect.FromFile(device, cShaderPath + file, macros, (Include)null, flags, (EffectPool)null);
		}
	}
}
