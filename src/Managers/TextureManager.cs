using System;
using System.Collections.Generic;

using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia.Managers
{
	/// <summary>
	/// Loads textures from files and keeps one texture per file and load options. The manager owns
	/// them: callers don't dispose them, and they are disposed when the device is destroyed.
	/// </summary>
	public class TextureManager
	{
		private static TextureManager mInstance = null;

		private Framework mFramework = null;
		private Device mDevice = null;
		private Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

		private TextureManager(Framework framework)
		{
			mFramework = framework;
			mFramework.Disposing += new EventHandler(OnDestroyDevice);
		}

		public static TextureManager GetInstance(Framework framework)
		{
			if (mInstance == null)
				mInstance = new TextureManager(framework);
			return mInstance;
		}

		/// <summary>
		/// Loads with the D3DX defaults: size, format and mip chain from the file.
		/// </summary>
		public Texture LoadTexture(Device device, string file)
		{
			string key = file;
			Texture texture = GetCached(device, key);
			if (texture == null)
			{
				texture = TextureLoader.FromFile(device, file);
				mTextures[key] = texture;
			}
			return texture;
		}

		/// <summary>
		/// Loads with the given number of mip levels into the given pool; size, format and filters are
		/// the D3DX defaults.
		/// </summary>
		public Texture LoadTexture(Device device, string file, int levels, Pool pool)
		{
			string key = file + "|" + levels + "|" + pool;
			Texture texture = GetCached(device, key);
			if (texture == null)
			{
				texture = TextureLoader.FromFile(device, file, 0, 0, levels, Usage.None, Format.Unknown, pool,
					Filter.Triangle | Filter.Dither, Filter.Box, 0);
				mTextures[key] = texture;
			}
			return texture;
		}

		/// <summary>
		/// Textures of another device are dropped first, as they can't be used with this one.
		/// </summary>
		private Texture GetCached(Device device, string key)
		{
			if (device != mDevice)
			{
				DisposeTextures();
				mDevice = device;
			}

			Texture texture;
			if (mTextures.TryGetValue(key, out texture))
				return texture;
			return null;
		}

		private void DisposeTextures()
		{
			foreach (Texture texture in mTextures.Values)
			{
				if (texture != null)
					texture.Dispose();
			}
			mTextures.Clear();
		}

		private void OnDestroyDevice(object sender, EventArgs e)
		{
			DisposeTextures();
			mDevice = null;
		}
	}
}
