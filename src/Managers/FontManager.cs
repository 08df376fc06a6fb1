using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.GUI;

using Font = Microsoft.DirectX.Direct3D.Font;

namespace DaltaVia.Managers
{
	/// <summary>
	/// Creates Direct3D fonts from font parameters. Every call makes a new font, owned by the
	/// caller.
	/// </summary>
	public class FontManager
	{
		private const int cDefaultHeight = 15;
		private const string cDefaultName = "Arial";

		private static FontManager mInstance = null;

		private Framework mFramework = null;

		private FontManager(Framework framework)
		{
			mFramework = framework;
		}

		public static FontManager GetInstance(Framework framework)
		{
			if (mInstance == null)
				mInstance = new FontManager(framework);
			return mInstance;
		}

		/// <summary>
		/// Null parameters give the default font, 15 pixels high Arial, which fits the 15-pixel lines
		/// of the debug output.
		/// </summary>
		public Font CreateFont(Device device, FontParameters parameters)
		{
			if (parameters == null)
			{
				return new Font(device, cDefaultHeight, 0, FontWeight.Normal, 1, false, CharacterSet.Default,
					Precision.Default, FontQuality.Default, PitchAndFamily.DefaultPitch | PitchAndFamily.FamilyDoNotCare,
					cDefaultName);
			}

			return new Font(device, parameters.fontHeight, parameters.fontWidth, parameters.fontWeight,
				parameters.fontMIP, parameters.fontIsItalic, parameters.fontCharacterSet, parameters.fontPrecision,
				parameters.fontQuality, parameters.fontPitchAndFamily,
				(parameters.fontName != null) ? parameters.fontName : cDefaultName);
		}
	}
}
