/*
 * Keeps a list of static model instances and draws them in three passes: the normal view, a view
 * mirrored in the water plane, and the light's shadow map. Each object holds its model data,
 * attributes with a world matrix, and an effect made from the gouraud shader. On device creation a
 * StaticObjectsReader is built on the objects file under the model path, with this renderer passed
 * in. On device destruction every effect is disposed and the list emptied. Update must hand over a
 * frustum before Render, because the culling test reads it.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Managers;
using DaltaVia.Game;
using DaltaVia.Helpers;
using DaltaVia.Terrain;

namespace DaltaVia.Objects
{
  public class StaticObjectsRenderer : DeviceUser, IRenderer, IReflectionRenderer, IShadowMapRenderer
  {
    /// <summary>
    /// Set on device creation and reset; AddObject loads models and effects on this device, so
    /// objects can only be added once one exists.
    /// </summary>
    private Device mDevice = null;
    private string mModelPath = null;
    private GameCamera mCamera = null;
    public System.Collections.ArrayList mStaticObjects = null;
    /// <summary>
    /// Water level used for the reflection mirror and the clip plane; it stays 0 until
    /// SetWaterHeight is called.
    /// </summary>
    private float mWaterHeight = 0.0f;
    private ViewFrustum mFrustum = null;

    private HeightMap mHeightMap = null;
    public HeightMap HeightMap
    {
      get { return mHeightMap; }
      set { mHeightMap = value; }
    }
    private TerrainParameters mTerrainParameters = null;
    public TerrainParameters TerrainParameters
    {
      get { return mTerrainParameters; }
      set { mTerrainParameters = value; }
    }

    private int mShadowMapResolution = 1024;
    public int ShadowMapResolution
    {
        set { mShadowMapResolution = value; }
    }

    private float mShadowMapOffset = 0.00005f;
    public float ShadowMapOffset
    {
        set { mShadowMapOffset = value; }
    }

    public StaticObjectsRenderer(Framework framework, GameCamera camera, string modelPath) : base(framework)
    {
      mCamera = camera;
      mModelPath = modelPath;
      mStaticObjects = new System.Collections.ArrayList();
    }

    /// <summary>
    /// Loads the model through the model manager and gives the object default attributes and an
    /// effect from the effect manager. The object is appended so every later pass draws it, and the
    /// caller positions it through the returned reference.
    /// </summary>
    public StaticObject AddObject(string modelFile)
    {
        StaticObject obj = new StaticObject();

        ModelManager mgr = ModelManager.GetInstance(mFramework);
        obj.ModelData = mgr.LoadModel(mDevice, mModelPath, modelFile);

        obj.Attributes = new ObjectAttributes();
        ShaderFlags flags = ShaderFlags.None;
        EffectManager eMgr = EffectManager.GetInstance(mFramework);
        obj.RenderEffect = eMgr.CreateEffect(mDevice, "Objects/gouraud.fx", null, flags);

        mStaticObjects.Add(obj);
        return obj;
    }

    /// <summary>
    /// Maps heightmap coordinates to world space with the terrain centred on the origin, and takes
    /// the height from the heightmap; HeightMap and TerrainParameters must be set first. With a map
    /// size of 256 and WidthScale 2, x = 128 gives 128 * 2 - 512 / 2 = 0, and x = 0 gives -256.
    /// </summary>
    public StaticObject PlaceObjectOnTerrain(string modelFile, float x, float y)
    {
      StaticObject obj = AddObject(modelFile);
      obj.Attributes.Translation = new Vector3(x * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2,
                                                mHeightMap.GetHeightFloat(x, y) * mTerrainParameters.HeightScale,
                                                y * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2);
      return obj;
    }

    protected override void OnCreateDevice(object sender, DeviceEventArgs e)
    {
      UseCreatedDevice(e.Device);
    }
    protected override void OnResetDevice(object sender, DeviceEventArgs e)
    {
      // Only the device reference is refreshed; the objects and their effects are kept across a
      // reset.
      mDevice = e.Device;
    }
    protected override void OnLostDevice(object sender, EventArgs e)
    { }
    protected override void OnDestroyDevice(object sender, EventArgs e)
    {
      // UseCreatedDevice reads the objects again on the next device, so their effects go here.
      foreach (StaticObject obj in mStaticObjects)
        obj.RenderEffect.Dispose();
      mStaticObjects.Clear();
    }

    public override void UseCreatedDevice(Device device)
    {
      mDevice = device;

      StaticObjectsReader soReader = new StaticObjectsReader(mModelPath + "StaticObjects.xml", this);
    }

    /// <summary>
    /// Used by both the normal and the reflection pass. Each object that passes the test is drawn
    /// once per mesh subset, with that subset's texture and every pass of the named technique, and
    /// the face counts of drawn objects are summed. Alpha blending is switched off again at the
    /// end, so later renderers start without it.
    /// </summary>
    public int RenderShared(Device device, float elapsedTime, DirectionalLight dirLight,
                            Matrix matView, string RenderTechnique, bool renderReflection)
    {
      int nrPolys = 0;
      Matrix matTemp;

      device.RenderState.AlphaBlendEnable = true;
      device.RenderState.SourceBlend = Blend.SourceAlpha;
      device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

      // Built from the water height less 0.5 and passed unchanged to every effect as clipPlane;
      // how it is applied is left to the shader.
      Vector4 vecClipPlane = new Vector4(0, 1, 0, mWaterHeight - 0.5f);
      for (int i = 0; i < mStaticObjects.Count; i++)
      {
        StaticObject obj = (StaticObject)mStaticObjects[i];
        matTemp = obj.Attributes.MatWorld * matView * mCamera.ProjectionMatrix;

        // In the reflection pass every object is drawn without the frustum test; otherwise
        // IsVisible also stores the result in the object's attributes.
        if (renderReflection || IsVisible(obj, obj.Attributes.MatWorld))
        {
          // w is 0 so the vector is a pure direction; it is normalised and then passed negated.
          Vector4 vecLightDir = new Vector4(dirLight.LightDirection.X, dirLight.LightDirection.Y, dirLight.LightDirection.Z, 0);
          vecLightDir.Normalize();

          obj.RenderEffect.SetValue("matWorldViewProj", matTemp);
          obj.RenderEffect.SetValue("matWorld", obj.Attributes.MatWorld);
          obj.RenderEffect.SetValue("vecLightDir", -vecLightDir);
          obj.RenderEffect.SetValue("vecLightColor", dirLight.LightColor);
          obj.RenderEffect.SetValue("vecShadowColor", dirLight.ShadowColor);
          obj.RenderEffect.SetValue("clipPlane", vecClipPlane);

          obj.RenderEffect.Technique = RenderTechnique;
          // Subset j is drawn with texture j, so MeshTextures needs at least as many entries as
          // MeshMaterials.
          for (int j = 0; j < obj.ModelData.MeshMaterials.Length; j++)
          {
            obj.RenderEffect.SetValue("baseTexture", obj.ModelData.MeshTextures[j]);

            int nrPasses = obj.RenderEffect.Begin(FX.None);
            for (int pass = 0; pass < nrPasses; pass++)
            {
              obj.RenderEffect.BeginPass(pass);
              obj.ModelData.Mesh.DrawSubset(j);
              obj.RenderEffect.EndPass();
            }
            obj.RenderEffect.End();
          }

          // Counts the mesh's faces once per drawn object, however many passes the technique has.
          nrPolys += obj.ModelData.Mesh.NumberFaces;
        }
      }

      device.RenderState.AlphaBlendEnable = false;

      return nrPolys;
    }
    private bool IsVisible(StaticObject obj, Matrix matWorld)
    {
      // The model's bounding sphere centre is moved into world space, and only its x, y and z are
      // kept.
      Vector4 vNewCenter = Vector3.Transform(obj.ModelData.SphereCenter, matWorld);
      Vector3 vNewCenter3 = new Vector3(vNewCenter.X, vNewCenter.Y, vNewCenter.Z);

      // The radius is scaled by the X scaling alone; a radius of 2 with Scaling.X 3 tests a sphere
      // of radius 6.
      float newRadius = obj.ModelData.SphereRadius * obj.Attributes.Scaling.X;

      if (mFrustum.CullSphere(vNewCenter3, newRadius) == ViewFrustum.Visibility.NotVisible)
      {
        obj.Attributes.IsVisible = false;
      }
      else
      {
        obj.Attributes.IsVisible = true;
      }

      return obj.Attributes.IsVisible;
    }

    public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
    {
      return RenderShared(device, elapsedTime, dirLight, mCamera.ViewMatrix, "Render", false);
    }
    public void Update(float elapsedTime, ViewFrustum frustum)
    {
      mFrustum = frustum;
    }

    public int RenderReflection(Device device, float elapsedTime, DirectionalLight dirLight)
    {
      // The mirror reverses the winding of every triangle, so the culled winding is swapped for
      // this pass and set back to counterclockwise afterwards.
      device.RenderState.CullMode = Cull.Clockwise;

      Matrix mat = Matrix.Identity;
      // This is the plane y - h = 0 at the water height; reflecting through it maps a point at y =
      // 12 to y = 8 when the water is at 10.
      Plane plane = new Plane(0, 1, 0, -mWaterHeight);
      mat.Reflect(plane);
      Matrix matView = mat * mCamera.ViewMatrix;
      RenderShared(device, elapsedTime, dirLight, matView, "RenderReflection", true);

      device.RenderState.CullMode = Cull.CounterClockwise;

      return 0;
    }
    public void SetWaterHeight(float waterHeight)
    {
      mWaterHeight = waterHeight;
    }

    public int RenderToShadowMap(Device device, float elapsedTime, DirectionalLight dirLight)
    {
        int nrPolys = 0;
        Matrix matTemp;

        // Every object goes into the shadow map with no frustum test, using its world matrix times
        // the light's view and projection.
        foreach (StaticObject obj in mStaticObjects)
        {
            matTemp = obj.Attributes.MatWorld * dirLight.MatLightViewProjection;

            obj.RenderEffect.SetValue("matLightWorldViewProj", matTemp);
            obj.RenderEffect.Technique = "CreateShadowMap";

            for (int j = 0; j < obj.ModelData.MeshMaterials.Length; j++)
            {
                obj.RenderEffect.SetValue("baseTexture", obj.ModelData.MeshTextures[j]);
                int nrPasses = obj.RenderEffect.Begin(FX.None);
                for (int pass = 0; pass < nrPasses; pass++)
                {
                    obj.RenderEffect.BeginPass(pass);
                    obj.ModelData.Mesh.DrawSubset(j);
                    obj.RenderEffect.EndPass();
                }
                obj.RenderEffect.End();
            }
            nrPolys += obj.ModelData.Mesh.NumberFaces;
        }

        return nrPolys;
    }
  }
}
