// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// Effect: FromFile reads the .fx file (and fails when it is missing); values set by name are kept;
// Begin reports one pass and the passes draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.DirectX;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>A preprocessor define handed to the effect compiler.</summary>
	public struct Macro
	{
		public string Name;
		public string Definition;
	}

	/// <summary>Include handler for effect compilation (no members are called).</summary>
	public class Include
	{
	}

	/// <summary>Pool of shared effect parameters (no members are called).</summary>
	public class EffectPool
	{
	}

	public class Effect : IDisposable
	{
		private readonly string mSource;
		private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
		private bool mInBegin;

		private Effect(string source)
		{
			mSource = source;
		}

		/// <summary>Reads the effect source; throws FileNotFoundException when the file is missing.</summary>
		public static Effect FromFile(Device device, string sourceDataFile, Macro[] preprocessorDefines, Include includeFile,
			ShaderFlags flags, EffectPool pool)
		{
			if (sourceDataFile == null)
				throw new ArgumentNullException("sourceDataFile");
			if (!File.Exists(sourceDataFile))
				throw new FileNotFoundException("Effect file not found: " + sourceDataFile, sourceDataFile);
			return new Effect(File.ReadAllText(sourceDataFile));
		}

		/// <summary>The technique used by Begin; kept by name.</summary>
		public string Technique { get; set; }

		public void SetValue(string parameter, float value) { Set(parameter, value); }
		public void SetValue(string parameter, float[] value) { Set(parameter, value); }
		public void SetValue(string parameter, Vector4 value) { Set(parameter, value); }
		public void SetValue(string parameter, Matrix value) { Set(parameter, value); }
		public void SetValue(string parameter, ColorValue value) { Set(parameter, value); }
		public void SetValue(string parameter, BaseTexture value) { Set(parameter, value); }

		private void Set(string parameter, object value)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter");
			Array array = value as Array;
			mValues[parameter] = array != null ? array.Clone() : value;
		}

		/// <summary>Starts the technique; returns the number of passes (always 1).</summary>
		public int Begin(FX flags)
		{
			mInBegin = true;
			return 1;
		}

		public void BeginPass(int pass)
		{
			if (!mInBegin)
				throw new InvalidOperationException("Effect.BeginPass called outside Begin/End.");
			if (pass != 0)
				throw new ArgumentOutOfRangeException("pass");
		}

		public void EndPass()
		{
		}

		public void End()
		{
			mInBegin = false;
		}

		public void Dispose()
		{
		}
	}
}
