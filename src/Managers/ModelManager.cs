using System;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia.Managers
{
	/// <summary>
	/// Loads meshes with their materials and textures, and keeps one model per file. Models are
	/// shared by every object that uses the file; the manager owns them and disposes their meshes
	/// when the device is destroyed.
	/// </summary>
	public class ModelManager
	{
		private static ModelManager mInstance = null;

		private Framework mFramework = null;
		private Device mDevice = null;
		private Dictionary<string, Model> mModels = new Dictionary<string, Model>();

		private ModelManager(Framework framework)
		{
			mFramework = framework;
			mFramework.Disposing += new EventHandler(OnDestroyDevice);
		}

		public static ModelManager GetInstance(Framework framework)
		{
			if (mInstance == null)
				mInstance = new ModelManager(framework);
			return mInstance;
		}

		/// <summary>
		/// Loads path + file. The textures the materials name are looked for in the same path.
		/// </summary>
		public Model LoadModel(Device device, string path, string file)
		{
			// Models of another device can't be drawn with this one.
			if (device != mDevice)
			{
				DisposeModels();
				mDevice = device;
			}

			string key = path + file;
			Model model;
			if (mModels.TryGetValue(key, out model))
				return model;

			ExtendedMaterial[] materials;
			Mesh mesh = Mesh.FromFile(path + file, MeshFlags.Managed, device, out materials);

			Material[] meshMaterials;
			Texture[] meshTextures;
			if (materials == null || materials.Length == 0)
			{
				// A mesh without materials still has subset 0, drawn white and untextured.
				Material material = new Material();
				material.Diffuse = Color.White;
				material.Ambient = Color.White;
				meshMaterials = new Material[] { material };
				meshTextures = new Texture[] { null };
			}
			else
			{
				meshMaterials = new Material[materials.Length];
				meshTextures = new Texture[materials.Length];
				TextureManager textureManager = TextureManager.GetInstance(mFramework);
				for (int i = 0; i < materials.Length; i++)
				{
					meshMaterials[i] = materials[i].Material3D;
					// The files set no ambient colour, so it follows the diffuse one.
					meshMaterials[i].Ambient = meshMaterials[i].Diffuse;

					string textureFile = materials[i].TextureFilename;
					if (textureFile != null && textureFile.Length > 0)
						meshTextures[i] = textureManager.LoadTexture(device, path + textureFile);
					else
						meshTextures[i] = null;
				}
			}

			Vector3 sphereCenter;
			float sphereRadius;
			GraphicsStream vertexData = mesh.LockVertexBuffer(LockFlags.ReadOnly);
			try
			{
				sphereRadius = Geometry.ComputeBoundingSphere(vertexData, mesh.NumberVertices, mesh.VertexFormat, out sphereCenter);
			}
			finally
			{
				mesh.UnlockVertexBuffer();
			}

			model = new Model(new ModelParameters(file), mesh, meshMaterials, meshTextures, sphereCenter, sphereRadius);
			mModels[key] = model;
			return model;
		}

		private void DisposeModels()
		{
			foreach (Model model in mModels.Values)
			{
				if (model.Mesh != null)
					model.Mesh.Dispose();
			}
			mModels.Clear();
		}

		private void OnDestroyDevice(object sender, EventArgs e)
		{
			DisposeModels();
			mDevice = null;
		}
	}
}
