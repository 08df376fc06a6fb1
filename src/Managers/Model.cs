using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DaltaVia.Managers
{
	/// <summary>
	/// What a model was loaded from.
	/// </summary>
	public class ModelParameters
	{
		private string mModelFile;

		public ModelParameters(string modelFile)
		{
			mModelFile = modelFile;
		}

		/// <summary>
		/// The file name as given to ModelManager.LoadModel, without the model path.
		/// </summary>
		public string ModelFile
		{
			get { return mModelFile; }
		}
	}

	/// <summary>
	/// A loaded mesh with one material and one texture (or null) per subset, and its bounding
	/// sphere in model space.
	/// </summary>
	public class Model
	{
		private ModelParameters mModelParameters;
		private Mesh mMesh;
		private Material[] mMeshMaterials;
		private Texture[] mMeshTextures;
		private Vector3 mSphereCenter;
		private float mSphereRadius;

		public Model(ModelParameters modelParameters, Mesh mesh, Material[] meshMaterials, Texture[] meshTextures,
			Vector3 sphereCenter, float sphereRadius)
		{
			mModelParameters = modelParameters;
			mMesh = mesh;
			mMeshMaterials = meshMaterials;
			mMeshTextures = meshTextures;
			mSphereCenter = sphereCenter;
			mSphereRadius = sphereRadius;
		}

		public ModelParameters ModelParameters
		{
			get { return mModelParameters; }
		}

		public Mesh Mesh
		{
			get { return mMesh; }
		}

		public Material[] MeshMaterials
		{
			get { return mMeshMaterials; }
		}

		public Texture[] MeshTextures
		{
			get { return mMeshTextures; }
		}

		public Vector3 SphereCenter
		{
			get { return mSphereCenter; }
		}

		public float SphereRadius
		{
			get { return mSphereRadius; }
		}
	}
}
