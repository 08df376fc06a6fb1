using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using FMOD;

using DaltaVia.Managers;
using DaltaVia.Helpers;
using DaltaVia.Skydome;
using DaltaVia.Terrain;
using DaltaVia.Water;
using DaltaVia.GUI;
using DaltaVia.Objects;
using DaltaVia.Particles;
using DaltaVia.PRT;

namespace DaltaVia.Game
{
    public partial class GameRenderer : DeviceUser, IRenderManager
    {
        #region constants, variables

        // PRT data
        private int mSHSqrtNumSamples;
        private int mSHNumBands;
        private float mPRTSimulatorEpsilon;
        private SHLight mSHDayLight;   // SH lighting that will be applied during midday
        private SHLight mSHNightLight; // SH lighting that will be applied during midnight
        private SHLight mSHLerpedLight;// SH lighting that will be used for terrain rendering on DayNight change
        private bool mIsFirstFrame;

        // music - FMOD
        private FMOD.System mFMODSystem = null;
        private FMOD.Sound mFMODMusic = null;
        private FMOD.Channel mFMODChannel = null;

        // bloom rendering
        private Surface mBloomRenderSurface; // here we will render the scene normally
        private Surface mBloomSurface2; // here we will blend the original scene (with extended gaussian and multiplied with 2 if brighter than bloom threshold)
        private Surface mBloomSurface3; // here we will blend the original scene (no gaussian blur, multiplied with 2 if brighter than bloom threshold)
        private Texture mBloomRenderTargetTexture; // original texture we will use for bloom rendering
        private Texture mBloomRenderTexture2; // texture which will be used for extended gaussian blending
        private Texture mBloomRenderTexture3; // temporary texture for storing bright areas
        private Effect mBloomEffect; // effect object that handles bloom-rendering

        // message handling vars
        private float mBloomExposureLevel;

        private GameCamera mGameCamera = null;                 // the camera object
        private ViewFrustum mViewFrustum = null;               // view frustum object

        private GameInterface mGameInterface = null;           // game interface object

        // renderers
        private TerrainRenderer mTerrainRenderer = null;       // renderer for the terrain
        private WaterRenderer mWaterRenderer = null;           // renderer for the water plane
        private SkydomeRenderer mSkydomeRenderer = null;       // renderer for the sky dome
        private StaticObjectsRenderer mStaticObjectsRenderer = null; // renderer for the static meshes
        private ParticleRenderer mParticleRenderer = null;     // renderer for particles

        private PostProcessRenderer mPostProcessRenderer = null; // post process renderer (Bloom, Light Scattering,...)

        // vars and class to store the level parameters
        private LevelParameters mLevelParameters = null;
        private string mLevelPath = null;

        // vars for lighting
        private DirectionalLight mDirectionalLight = null;

        // vars for reflection rendering
        private Texture mReflectTexture = null;            // texture we will render the reflections to
        private Surface mReflectSurface = null;            // surface of the texture
        private RenderToSurface mReflectRender = null;     // render

        // variable for PRT calculation
        private PRTTransportSimulator mTransportSimulator = null; // transport simulator

        // vars for shadow map rendering
        private Texture mTerrainShadowMapTexture = null;            // shadow map texture
        private Surface mTerrainShadowMapSurface = null;            // shadowmap surface
        private Texture mObjectShadowMapTexture = null;             // shadow map texture
        private Surface mObjectShadowMapSurface = null;             // shadowmap surface
        private RenderToSurface mShadowMapRender = null;            // render

        // vars for demo mode
        private CameraControlPoints mControlPoints = null;
        private CameraControl mCameraControl = null;
        private bool mAutomatedCamera = true;
        private float mDemoTimer = 0.0f;
        // demo mode
        private bool mDemoMode = true;
        private float mTerrainBorderChangePerSec = 0.0f;

        // Bloom fade in and out
        private float mBloomFadeInChangePerSec = 0.0f;
        private float mBloomFadeOutChangePerSec = 0.0f;

        // game state handler
        private IGameStateHandler mGameStateHandler = null;

        #endregion

        #region methods

        /**
         * constructor
         */
        public GameRenderer(Framework framework, IGameStateHandler gameStateHandler, string levelPath)
            : base(framework)
        {
            // create interface
            mGameInterface = new GameInterface(framework);

            // load the level params
            mLevelPath = levelPath;
            mLevelParameters = new LevelParameters(mLevelPath + "Level.xml");
            mBloomExposureLevel = mLevelParameters.BloomExposureLevel;

            // create the camera object
            mGameCamera = new GameCamera();

            // create viewfrustum object
            mViewFrustum = new ViewFrustum();

            // create the control point object
            mControlPoints = new CameraControlPoints();

            // and finally load the camera path
            mCameraControl = new CameraControl(mLevelPath + "camera.xml");

            /**
             * terrain renderer
             */
            mTerrainRenderer = new TerrainRenderer(framework, mGameCamera, mLevelPath + @"Terrain/");

            /**
             * water renderer
             */
            mWaterRenderer = new WaterRenderer(framework, mGameCamera, mLevelPath + @"Water/");

            /*
             * skydome renderer
             */
            mSkydomeRenderer = new SkydomeRenderer(framework, mGameCamera, mLevelPath + @"Skydome/", mWaterRenderer.WaterHeight, mWaterRenderer.WaterWidth / 2.0f);

            /*
             * particle effects
             */
            mParticleRenderer = new ParticleRenderer(framework, mGameCamera, mLevelPath + @"Particles/");

            /*
             * Post-Process manager
             */
            mPostProcessRenderer = new PostProcessRenderer(framework);

            /*
             * Static rendering objects
             */
            mStaticObjectsRenderer = new StaticObjectsRenderer(framework, mGameCamera, mLevelPath + @"Models/");
            // The height map and terrain parameters exist only once the terrain renderer is
            // constructed, so object and particle setup must follow it.
            mStaticObjectsRenderer.HeightMap = mTerrainRenderer.HeightMap; // must be passed for correct object placement
            mStaticObjectsRenderer.TerrainParameters = mTerrainRenderer.TerrainParameters; // and terrain parameters accordingly

            // particle renderer must sense high and terrain and terrain params as well (smoke has to be spawned)
            mParticleRenderer.HeightMap = mTerrainRenderer.HeightMap;
            mParticleRenderer.TerrainParameters = mTerrainRenderer.TerrainParameters;

            // set the water renderers water depth value so that transition from far to near terrain field and
            // shoreline rendering can begin at depth 0
            mTerrainRenderer.SetWaterHeight(mWaterRenderer.WaterHeight);

            // Terrain and water both receive the skydome's sun-below-horizon pitches so their day
            // and night transitions switch at the same sun angle as the sky.
            mTerrainRenderer.SetSunPitches(mSkydomeRenderer.SunBelowHorizonPitch, mSkydomeRenderer.SunCenterBelowHorizonPitch);
            mStaticObjectsRenderer.SetWaterHeight(mWaterRenderer.WaterHeight);
            mParticleRenderer.SetWaterHeight(mWaterRenderer.WaterHeight);

            mWaterRenderer.SetSunPitches(mSkydomeRenderer.SunBelowHorizonPitch, mSkydomeRenderer.SunCenterBelowHorizonPitch);

            // also pass some level params to the terrain for PRT and shadow map generation
            mTerrainRenderer.SHNumBands = mLevelParameters.PRTNumBands;
            mTerrainRenderer.ShadowMapResolution = mLevelParameters.ShadowMapSize;
            mTerrainRenderer.ShadowMapOffset = mLevelParameters.ShadowMapOffset;

            // create directional light
            Vector3 terrainDimensions = mTerrainRenderer.TerrainSize;

            // create directional light object
            mDirectionalLight = new DirectionalLight(
                0.0f, ColorValue.FromColor(Color.White), new Vector3(0.0f, 1.0f, 0.0f),
                terrainDimensions.X, terrainDimensions.Y,
                mLevelParameters.ShadowMapSize, mLevelParameters.ShadowMapMinLightY);

            // now we have to wait for the first frame which will be black to avoid ugly
            // flickering when starting the app
            mIsFirstFrame = true;

            // callback object
            mGameStateHandler = gameStateHandler;

            // sun start values
            mSkydomeRenderer.SunZenith = mLevelParameters.mSunStartPosition;

            // terrain border moving values
            mTerrainBorderChangePerSec = mLevelParameters.mTerrainBorderMoveChange / mLevelParameters.mTerrainBorderMoveDuration;

            // start and end times in seconds for bloom fade in and out
            mBloomFadeInChangePerSec = mLevelParameters.BloomExposureLevel / mLevelParameters.mBloomFadeInDuration;
            // Both fade rates spread the full level exposure over their duration, so the ramp
            // reaches the target in exactly that time. For example, an exposure of 1.2 over a 4
            // second fade gives 0.3 per second. A duration of zero makes the rate infinite.
            mBloomFadeOutChangePerSec = mLevelParameters.BloomExposureLevel / mLevelParameters.mBloomFadeOutDuration;

            // music
            LoadMusic();
        }

        private void PreparePRT()
        {
            // create transport simulator
            mSHSqrtNumSamples = mLevelParameters.PRTSqrtNumSamples;
            // The band count is validated by the simulator, and the checked value, not the raw
            // level value, is used from here on.
            mSHNumBands = PRTTransportSimulator.CheckNumBands(mLevelParameters.PRTNumBands);
            mPRTSimulatorEpsilon = mLevelParameters.PRTEpsilon;

            mTransportSimulator = new PRTTransportSimulator(mSHSqrtNumSamples, mSHNumBands, mPRTSimulatorEpsilon);
            // The terrain mesh must be added before CalculateDiffuseTransfer, which computes
            // transfer only for the objects already added.
            mTransportSimulator.AddPRTObject(mTerrainRenderer.prtObjects); // pass the mesh
            mTransportSimulator.CalculateDiffuseTransfer(); // calculate the transfer vectors 

            // create the PRT objects - must be done AFTER transfer calculations
            mTerrainRenderer.BuildRenderablePRTObject(mSHNumBands);

            // get the shadow brightness and shadow luminance from the transfer simulator for day light and night
            mSHDayLight = mTransportSimulator.CreateSHLight(
                mLevelParameters.DayLightMaxTheta,
                new ColorValue(0.0f, 0.0f, 0.0f), // shadow luminance, if black this simulate complete shadow blocking (should be black normally)
                mLevelParameters.DayLightLightScale,
                SHLight.DefaultScaleStep,
                SHLight.DefaultRotationStep,
                mLevelParameters.DayLightLightFuncInRadius,
                mLevelParameters.DayLightLightFuncOutRadius,
                mLevelParameters.DayLightNormalize);

            // When night reuses the day scale, normalisation is forced off so the night light
            // keeps the day light's absolute scale.
            bool normalize;
            float dayScale;
            if (mLevelParameters.NightLightUseDayLightScale)
            {
                normalize = false;
                // This reads the scale the day light ended up with after its own creation, so the
                // day light must be created first.
                dayScale = mSHDayLight.ScaleFactor;
            }
            else
            {
                normalize = mLevelParameters.NightLightNormalize;
                dayScale = mLevelParameters.NightLightLightScale;
            }

            mSHNightLight = mTransportSimulator.CreateSHLight(
                mLevelParameters.NightLightMaxTheta,
                new ColorValue(0.0f, 0.0f, 0.0f), // shadow luminance, if black this simulate complete shadow blocking (should be black normally)
                dayScale,
                SHLight.DefaultScaleStep,
                SHLight.DefaultRotationStep,
                mLevelParameters.NightLightLightFuncInRadius,
                mLevelParameters.NightLightLightFuncOutRadius,
                normalize);

            // in the end create the lerped light object which will later be used to lerp between day and night
            mSHLerpedLight = mTransportSimulator.CreateSHLight(
                SHLight.DefaultMaxTheta,
                new ColorValue(0.0f, 0.0f, 0.0f), // shadow luminance, if black this simulate complete shadow blocking (should be black normally)
                SHLight.DefaultLightScale,
                SHLight.DefaultScaleStep,
                SHLight.DefaultRotationStep,
                SHLight.DefaultLightFuncInRadius,
                SHLight.DefaultLightFuncOutRadius,
                false);
        }

        /**
         * called when device is created
         */
        protected override void OnCreateDevice(Object sender, DeviceEventArgs e)
        {
            // The subrenderers are not given the device here. The public overload below is the
            // path that passes it on.
            UseCreatedDevice(e.Device, false); // false means: dont create objects of subrenderers
        }

        /**
         * called wehen device is lost
         */
        protected override void OnLostDevice(Object sender, EventArgs e)
        {
            // Dispose all local textures, surfaces and the render to surface objects
            // local texture and surface objects
            if (mReflectRender != null)
                mReflectRender.OnLostDevice();
            // Render targets in Pool.Default must be released before the device can be reset. The
            // fields are nulled so the destroy path does not dispose them twice.
            if (mReflectTexture != null)
            {
                mReflectTexture.Dispose();
                mReflectTexture = null;
            }
            if (mReflectSurface != null)
            {
                mReflectSurface.Dispose();
                mReflectSurface = null;
            }

            // lost device event again
            if (mShadowMapRender != null)
                mShadowMapRender.OnLostDevice();

            if (mTerrainShadowMapTexture != null)
            {
                mTerrainShadowMapTexture.Dispose();
                mTerrainShadowMapTexture = null;
            }
            if (mTerrainShadowMapSurface != null)
            {
                mTerrainShadowMapSurface.Dispose();
                mTerrainShadowMapSurface = null;
            }

            if (mObjectShadowMapTexture != null)
            {
                mObjectShadowMapTexture.Dispose();
                mObjectShadowMapTexture = null;
            }
            if (mObjectShadowMapSurface != null)
            {
                mObjectShadowMapSurface.Dispose();
                mObjectShadowMapSurface = null;
            }

            // bloom textures and surfaces
            if (mBloomRenderSurface != null)
            {
                mBloomRenderSurface.Dispose();
                mBloomRenderSurface = null;
            }
            if (mBloomRenderTargetTexture != null)
            {
                mBloomRenderTargetTexture.Dispose();
                mBloomRenderTargetTexture = null;
            }
            if (mBloomSurface2 != null)
            {
                mBloomSurface2.Dispose();
                mBloomSurface2 = null;
            }
            if (mBloomSurface3 != null)
            {
                mBloomSurface3.Dispose();
                mBloomSurface3 = null;
            }
            if (mBloomRenderTexture2 != null)
            {
                mBloomRenderTexture2.Dispose();
                mBloomRenderTexture2 = null;
            }
            if (mBloomRenderTexture3 != null)
            {
                mBloomRenderTexture3.Dispose();
                mBloomRenderTexture3 = null;
            }
        }

        /**
         * called when device is reset
         */
        protected override void OnResetDevice(Object sender, DeviceEventArgs e)
        {
            // build projection parameters
            SurfaceDescription desc = e.BackBufferDescription;
            // The aspect ratio comes from the current back buffer, so every reset after a resize
            // or fullscreen switch updates the projection.
            float aspectRatio = (float)desc.Width / (float)desc.Height;
            mGameCamera.SetProjectionParameters((float)Math.PI / 4, aspectRatio, 0.1f, 1000.0f);

            // local texture and surfaces
            mReflectRender.OnResetDevice();
            // The size and format must match the RenderToSurface created for reflections, which is
            // also 512 by 512 A8R8G8B8.
            mReflectTexture = new Texture(e.Device, 512, 512, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            mReflectSurface = mReflectTexture.GetSurfaceLevel(0);

            // shadow map textures and surfaces
            mShadowMapRender.OnResetDevice();
            // Both shadow maps use the same size and R32F format as the shadow RenderToSurface. A
            // mismatch between the target surface and that helper breaks BeginScene.
            mTerrainShadowMapTexture = new Texture(e.Device, mLevelParameters.ShadowMapSize, mLevelParameters.ShadowMapSize, 1, Usage.RenderTarget, Format.R32F, Pool.Default);
            mTerrainShadowMapSurface = mTerrainShadowMapTexture.GetSurfaceLevel(0);
            mObjectShadowMapTexture = new Texture(e.Device, mLevelParameters.ShadowMapSize, mLevelParameters.ShadowMapSize, 1, Usage.RenderTarget, Format.R32F, Pool.Default);
            mObjectShadowMapSurface = mObjectShadowMapTexture.GetSurfaceLevel(0);

            // create texture and surface for bloom rendering
            mBloomRenderTargetTexture = new Texture(e.Device, desc.Width, desc.Height, 1,
                Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            mBloomRenderSurface = mBloomRenderTargetTexture.GetSurfaceLevel(0);
            // Both bloom work textures are half the back buffer size, with integer division. For
            // example, 1280x720 gives 640x360, and an odd width such as 1281 truncates to 640.
            mBloomRenderTexture2 = new Texture(e.Device, desc.Width / 2, desc.Height / 2, 1,
                Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            mBloomSurface2 = mBloomRenderTexture2.GetSurfaceLevel(0);
            mBloomRenderTexture3 = new Texture(e.Device, desc.Width / 2, desc.Height / 2, 1,
                Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            mBloomSurface3 = mBloomRenderTexture3.GetSurfaceLevel(0);
        }

        /**
         * called when device should be destroyed
         */
        protected override void OnDestroyDevice(Object sender, EventArgs e)
        {
            // destroy textures and surfaces
            // Dispose all local textures, surfaces and the render to surface objects
            // local texture and surface objects
            if (mReflectTexture != null)
            {
                mReflectTexture.Dispose();
                mReflectTexture = null;
            }
            if (mReflectSurface != null)
            {
                mReflectSurface.Dispose();
                mReflectSurface = null;
            }
            if (mReflectRender != null)
            {
                mReflectRender.Dispose();
                mReflectRender = null;
            }

            // shadow map render, textures and surfaces
            if (mShadowMapRender != null)
            {
                mShadowMapRender.Dispose();
                mShadowMapRender = null;
            }
            if (mTerrainShadowMapTexture != null)
            {
                mTerrainShadowMapTexture.Dispose();
                mTerrainShadowMapTexture = null;
            }
            if (mTerrainShadowMapSurface != null)
            {
                mTerrainShadowMapSurface.Dispose();
                mTerrainShadowMapSurface = null;
            }

            if (mObjectShadowMapTexture != null)
            {
                mObjectShadowMapTexture.Dispose();
                mObjectShadowMapTexture = null;
            }
            if (mObjectShadowMapSurface != null)
            {
                mObjectShadowMapSurface.Dispose();
                mObjectShadowMapSurface = null;
            }

            // bloom textures and surfaces
            if (mBloomRenderSurface != null)
            {
                mBloomRenderSurface.Dispose();
                mBloomRenderSurface = null;
            }
            if (mBloomRenderTargetTexture != null)
            {
                mBloomRenderTargetTexture.Dispose();
                mBloomRenderTargetTexture = null;
            }
            if (mBloomSurface2 != null)
            {
                mBloomSurface2.Dispose();
                mBloomSurface2 = null;
            }
            if (mBloomSurface3 != null)
            {
                mBloomSurface3.Dispose();
                mBloomSurface3 = null;
            }
            if (mBloomRenderTexture2 != null)
            {
                mBloomRenderTexture2.Dispose();
                mBloomRenderTexture2 = null;
            }
            if (mBloomRenderTexture3 != null)
            {
                mBloomRenderTexture3.Dispose();
                mBloomRenderTexture3 = null;
            }

            // Music is shut down together with the device, so destroying the device also stops
            // playback.
            DisposeMusic();
        }

        /**
         * device user finalize
         */
        public override void DeviceUserFinalize()
        {
            // call base mehtod
            base.DeviceUserFinalize();

            // destroy subrenderers
            if (mGameInterface != null)
            {
                // Every subrenderer is finalized and nulled, so the null checks make a second call
                // harmless.
                mGameInterface.DeviceUserFinalize();
                mGameInterface = null;
            }

            if (mTerrainRenderer != null)
            {
                mTerrainRenderer.DeviceUserFinalize();
                mTerrainRenderer = null;
            }

            if (mWaterRenderer != null)
            {
                mWaterRenderer.DeviceUserFinalize();
                mWaterRenderer = null;
            }

            if (mSkydomeRenderer != null)
            {
                mSkydomeRenderer.DeviceUserFinalize();
                mSkydomeRenderer = null;
            }

            if (mStaticObjectsRenderer != null)
            {
                mStaticObjectsRenderer.DeviceUserFinalize();
                mStaticObjectsRenderer = null;
            }

            if (mParticleRenderer != null)
            {
                mParticleRenderer.DeviceUserFinalize();
                mParticleRenderer = null;
            }

            if (mPostProcessRenderer != null)
            {
                mPostProcessRenderer.DeviceUserFinalize();
                mPostProcessRenderer = null;
            }
        }

        /**
         * use created device
         */
        public override void UseCreatedDevice(Device device)
        {
            // The public entry point always forwards the device to all subrenderers.
            UseCreatedDevice(device, true);
        }

        /**
         * for first initializing we must use created device differently
         * so separate this process
         */
        private void UseCreatedDevice(Device device, bool callSubRenderers)
        {
            // setup camera positions and orientation
            mGameCamera.SetViewParameters(
                new Vector3(0.0f, 30.0f, -5f),
                new Vector3(0.0f, 0.00f, 0.0f));

            // reflection render
            mReflectRender = new RenderToSurface(device, 512, 512, Format.A8R8G8B8, true, DepthFormat.D24S8);
            // The shadow RenderToSurface is sized from the level's shadow map size and must agree
            // with the textures built in OnResetDevice.
            mShadowMapRender = new RenderToSurface(device, mLevelParameters.ShadowMapSize, mLevelParameters.ShadowMapSize, Format.R32F, true, DepthFormat.D24S8);

            // create combine effect
            ShaderFlags shaderFlags = ShaderFlags.None;
            // The bloom effect is created once per device, not per reset.
            mBloomEffect = EffectManager.GetInstance(mFramework).CreateEffect(device, @"PostProcess/Bloom.fx", null, shaderFlags);

            if (callSubRenderers)
            {
                mTerrainRenderer.UseCreatedDevice(device);
                mWaterRenderer.UseCreatedDevice(device);
                mSkydomeRenderer.UseCreatedDevice(device);
                mGameInterface.UseCreatedDevice(device);
                mStaticObjectsRenderer.UseCreatedDevice(device);
                mPostProcessRenderer.UseCreatedDevice(device);
                mParticleRenderer.UseCreatedDevice(device);
            }
        }

        /**
         * called when render is called
         */
        public void Render(Device device, float elapsedTime)
        {
            // do not render anything in the first frame
            if (mIsFirstFrame)
            {
                mIsFirstFrame = false;

                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);

                // The first frame presents only a black clear. Update uses the same flag for its
                // one-time setup, and this method clears it.
                return;
            }

            int trisRendered = 0;

            // next render cube map and reflection vectors
            trisRendered += mSkydomeRenderer.RenderCubeMap();

            // first prepare the reflection texture
            trisRendered += RenderReflections(device, elapsedTime);

            // render shadow map
            if (mSkydomeRenderer.IsSunBelowHorizon == false)
            {
                // The object shadow map is redrawn only while the sun is above the horizon.
                // Otherwise it keeps whatever it last held.
                trisRendered += RenderShadowMaps(device, elapsedTime);
            }

            // The water textures are handed over after the reflection pass has filled the
            // reflection texture this frame.
            mWaterRenderer.ReflectTexture = mReflectTexture;
            mWaterRenderer.CubeMap = mSkydomeRenderer.CubeMap;

            // and finally render the scene
            // draw terrain and water twice (to allow bloom-post-processing)
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.SkyBlue, 1.0f, 0);

            device.BeginScene();

            // Bloom draws the scene itself, so it must run between BeginScene and EndScene of the
            // back buffer.
            trisRendered += RenderBloom(device, elapsedTime);

            mGameInterface.Debug.NumTriangles = trisRendered;
            mGameInterface.Debug.CameraEyeLocation = mGameCamera.EyeLocation;
            mGameInterface.Debug.CameraLookAt = mGameCamera.LookAtPoint;
            mGameInterface.Debug.BloomExposureLevel = mBloomExposureLevel;
            // The debug interface is drawn only outside demo mode, on top of the bloomed image.
            if (!mDemoMode)
                mGameInterface.Render(device, elapsedTime, mDirectionalLight);
            device.EndScene();
        }

        /**
         * prepare reflections
         */
        private int RenderReflections(Device device, float elapsedTime)
        {
            int trisRendered = 0;

            // Begin the scene, temporarily swap render target (to begin scene for render to surface), keep the original one
            mReflectRender.BeginScene(mReflectSurface);

            // Clear the render target and the zbuffer 
            device.Clear(
                ClearFlags.Target | ClearFlags.ZBuffer,
                Color.FromArgb(
                    0,
                    (int)(mDirectionalLight.LightColor.Red * 255.0f),
                    (int)(mDirectionalLight.LightColor.Green * 255.0f),
                    (int)(mDirectionalLight.LightColor.Blue * 255.0f)),
                1.0f,
                0);

            // render terrain with PRT
            trisRendered += mTerrainRenderer.RenderPRTReflection(device, elapsedTime, mSHLerpedLight);

            // render objects
            trisRendered += mStaticObjectsRenderer.RenderReflection(device, elapsedTime, mDirectionalLight);

            // render particles
            trisRendered += mParticleRenderer.RenderReflection(device, elapsedTime, mDirectionalLight);

            // End scene and switch back the render surface
            mReflectRender.EndScene(Filter.None);

            return trisRendered;
        }

        /**
         * render shadow map
         */
        private int RenderShadowMaps(Device device, float elapsedTime)
        {
            int trisRendered = 0;

            // terrain shadow map not rendered anymore because it starts flickering. maybe it could
            // be rendered again by changing the shader

            // Begin the scene, temporarily swap render target (to begin scene for render to surface), keep the original one
            mShadowMapRender.BeginScene(mObjectShadowMapSurface);

            // Clear the render target and the zbuffer 
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.White, 1.0f, 0);

            // render object shadow map
            trisRendered += mStaticObjectsRenderer.RenderToShadowMap(device, elapsedTime, mDirectionalLight);

            // End scene and switch back the render surface
            mShadowMapRender.EndScene(Filter.None);

            return trisRendered;
        }

        private float GaussianDistribution(float x, float y, float sigma)
        {
            // This gives the Gaussian weight at offset (x, y). For example, with sigma 1 at the
            // origin the weight is 1 / sqrt(2π) ≈ 0.3989.
            float distribution = 1.0f / (float)Math.Sqrt(2.0 * Math.PI * sigma * sigma);
            distribution *= (float)Math.Exp(-((x * x) + (y * y)) / (2.0f * sigma * sigma));

            return distribution;
        }

        private void FMOD_ERRCHECK(FMOD.RESULT result)
        {
            if (result != FMOD.RESULT.OK)
            {
                // Errors are only reported in a message box. Execution continues after the box is
                // closed.
                MessageBox.Show("FMOD error! " + result + " - " + FMOD.Error.String(result));
            }
        }

        /**
         * load level music
         */
        private void LoadMusic()
        {
            uint version = 0;

            // init fmod engine
            FMOD.Factory.System_Create(ref mFMODSystem);
            mFMODSystem.init(32, FMOD.INITFLAG.NORMAL, IntPtr.Zero);

            // create fmod system
            FMOD.RESULT result = FMOD.Factory.System_Create(ref mFMODSystem);
            FMOD_ERRCHECK(result);

            result = mFMODSystem.getVersion(ref version);
            FMOD_ERRCHECK(result);

            // The comparison is numeric on the packed version value, and the hex formatting shows
            // it in that packed form.
            if (version < FMOD.VERSION.number)
            {
                MessageBox.Show("Error!  You are using an old version of FMOD " + version.ToString("X") +
                    ".  This program requires " + FMOD.VERSION.number.ToString("X") + ".");
            }

            result = mFMODSystem.init(32, FMOD.INITFLAG.NORMAL, IntPtr.Zero);
            FMOD_ERRCHECK(result);

            try
            {
                // The music file name is fixed under the level's Music folder.
                result = mFMODSystem.createSound(mLevelPath + @"Music/civ4.mp3", FMOD.MODE.HARDWARE, ref mFMODMusic);
                FMOD_ERRCHECK(result);

                // With looping off, the music plays once; Update starts it on the first frame.
                result = mFMODMusic.setMode(FMOD.MODE.LOOP_OFF);
                FMOD_ERRCHECK(result);
            }
            // swallow exception for non implemented streaming on computers that were built without streaming support
            catch (FmodException e)
            {
                System.Diagnostics.Debug.WriteLine("exc: " + e.Message);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("strange exc: " + e.Message);
                throw e;
            }
        }

        /**
         * handle fmod system
         */
        private void DisposeMusic()
        {
            if (mFMODSystem != null)
            {
                // The system is closed before release. It is not nulled afterwards.
                mFMODSystem.close();
                mFMODSystem.release();
            }
        }

        /**
         * Handle the key presses and send the messages to the appropriate objects.
         */
        public IntPtr HandleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
        {
            if (msg == NativeMethods.WindowMessage.KeyDown)
            {
                // Each Space press appends the current eye and look-at and rewrites cameraNew.xml
                // with all points recorded so far, leaving camera.xml untouched.
                if (wParam.ToInt32() == (int)Keys.Space)
                {
                    // add a control point
                    mControlPoints.AddControlPoint(mGameCamera.EyeLocation, mGameCamera.LookAtPoint);
                    // and save
                    mControlPoints.SaveToFile(mLevelPath + @"cameraNew.xml");
                    Console.WriteLine("control point added | eye:\n" + mGameCamera.EyeLocation + "\nlookAt: " + mGameCamera.LookAtPoint);
                }
                else if (wParam.ToInt32() == (int)Keys.C)
                {
                    // activate / deactivate camera flight
                    this.mAutomatedCamera = !this.mAutomatedCamera;
                }
                else if (wParam.ToInt32() == (int)Keys.N)
                {
                    // decrease scale
                    if (mSHDayLight != null)
                        mSHDayLight.DecreaseScale();
                }
                else if (wParam.ToInt32() == (int)Keys.M)
                {
                    // increase scale
                    if (mSHDayLight != null)
                        mSHDayLight.IncreaseScale();
                }
                else if (wParam.ToInt32() == (int)Keys.H)
                {
                    // increase yaw
                    if (mSHDayLight != null)
                        mSHDayLight.IncreaseYaw();
                }
                else if (wParam.ToInt32() == (int)Keys.J)
                {
                    // increase pitch
                    if (mSHDayLight != null)
                        mSHDayLight.IncreasePitch();
                }
                else if (wParam.ToInt32() == (int)Keys.Escape)
                {
                    // exit game
                    mGameStateHandler.gameState = GameStates.Exit;
                    // Escape returns before the camera sees the message.
                    return IntPtr.Zero;
                }
                else if (wParam.ToInt32() == (int)Keys.O)
                {
                    // Exposure is clamped at zero here, but P has no upper bound. In demo mode the
                    // fade logic in Update overwrites these changes outside the middle phase.
                    mBloomExposureLevel -= 0.01f;
                    if (mBloomExposureLevel < 0.0f)
                        mBloomExposureLevel = 0.0f;
                }
                else if (wParam.ToInt32() == (int)Keys.P)
                {
                    mBloomExposureLevel += 0.01f;
                }
                else if (wParam.ToInt32() == (int)Keys.U)
                {
                    if (mTerrainRenderer != null)
                        mTerrainRenderer.ModifyHeightTransition(-0.1f);
                }
                else if (wParam.ToInt32() == (int)Keys.I)
                {
                    if (mTerrainRenderer != null)
                        mTerrainRenderer.ModifyHeightTransition(0.1f);
                }
            }

            //Process the message within the camera
            mGameCamera.HandleMessages(hWnd, msg, wParam, lParam);

            return IntPtr.Zero;
        }

        /**
         * alle dinge passieren in dieser Mehode
         */
        public void Update(Device device, float elapsedTime)
        {
            // skip first update run
            if (mIsFirstFrame)
            {
                // create PRT
                PreparePRT();

                // toggle fullscreen
                mFramework.ToggleFullscreen();

                // and init music
                mFMODSystem.playSound(CHANNELINDEX.FREE, mFMODMusic, false, ref mFMODChannel);

                return;
            }

            // move camera
            mGameCamera.FrameMove(elapsedTime);

            // The order of the branches matters. The "not yet started" and "finished" tests must
            // come before the ramp tests, because the ramp ranges share their boundary values with
            // them. With the fade in at 2 s lasting 3 s, exposure stays 0 below 2 s and rises
            // between 2 s and 5 s.
            if (mDemoMode)
            {
                // demo mode: count timer
                mDemoTimer += elapsedTime;

                // demo mode: bloom fade in and out
                if (mDemoTimer < mLevelParameters.mBloomFadeInTime)
                {
                    // fade in not started
                    mBloomExposureLevel = 0.0f;
                }
                else if (mDemoTimer > mLevelParameters.mBloomFadeOutTime + mLevelParameters.mBloomFadeOutDuration)
                {
                    // fade out is over
                    mBloomExposureLevel = 0.0f;
                    // restart
                    mGameStateHandler.gameState = GameStates.Exit;
                    return;
                }
                else if (mDemoTimer >= mLevelParameters.mBloomFadeInTime && mDemoTimer <= mLevelParameters.mBloomFadeInTime + mLevelParameters.mBloomFadeInDuration)
                {
                    // fade in time
                    mBloomExposureLevel += mBloomFadeInChangePerSec * elapsedTime;
                }
                else if (mDemoTimer >= mLevelParameters.mBloomFadeOutTime && mDemoTimer <= mLevelParameters.mBloomFadeOutTime + mLevelParameters.mBloomFadeOutDuration)
                {
                    // fade out time
                    mBloomExposureLevel -= mBloomFadeOutChangePerSec * elapsedTime;
                }
                else if (mDemoTimer > mLevelParameters.mBloomFadeInTime + mLevelParameters.mBloomFadeInDuration && mDemoTimer < mLevelParameters.mBloomFadeOutTime)
                {
                    // something in between: set to exposure level
                    mBloomExposureLevel = mLevelParameters.BloomExposureLevel;
                }

                // demo mode: camera flight
                if (mAutomatedCamera)
                {
                    // The scripted camera runs after FrameMove, so the flight path overrides user
                    // movement for this frame. The frustum update below then uses the final
                    // camera.
                    mCameraControl.Update(mGameCamera, elapsedTime);
                }
            }

            // update viewfrustum
            mViewFrustum.UpdateFrustum(mGameCamera.ViewMatrix * mGameCamera.ProjectionMatrix);

            // update skydome first because of sun pitch value
            mSkydomeRenderer.Update(elapsedTime, mViewFrustum);

            // some infos for wetness calculation on terrain
            mWaterRenderer.IsSunVisible = !mSkydomeRenderer.IsSunBelowHorizon;
            // The water and terrain read the sun state the skydome produced in this frame's
            // update.
            mWaterRenderer.IsSunCenterBelowHorizon = mSkydomeRenderer.IsSunCenterBelowHorizon;
            mWaterRenderer.SunPitch = mSkydomeRenderer.SunPitch;

            mTerrainRenderer.IsSunVisible = !mSkydomeRenderer.IsSunBelowHorizon;
            mTerrainRenderer.IsSunCenterBelowHorizon = mSkydomeRenderer.IsSunCenterBelowHorizon;
            mTerrainRenderer.SunPitch = mSkydomeRenderer.SunPitch;

            // update terrain renderer
            mTerrainRenderer.Update(elapsedTime, mViewFrustum);

            // update water
            mWaterRenderer.Update(elapsedTime, mViewFrustum);

            // update objects
            mStaticObjectsRenderer.Update(elapsedTime, mViewFrustum);

            // update particles
            mParticleRenderer.Update(elapsedTime, mViewFrustum);

            mSHLerpedLight.Yaw = mSkydomeRenderer.SunYaw;
            // The lerped light follows the sky's sun, so the skydome must be updated earlier in
            // this method.
            mSHLerpedLight.Pitch = mSkydomeRenderer.SunPitch;
            mSHLerpedLight.LightColor = mSkydomeRenderer.LightColor;
            // Yaw, pitch and colour are set on the lerped light before blending. Night intensity
            // weights the night light against the day light, and the result is written back into
            // the same object.
            SHLight.LerpSHLight(mSHDayLight, mSHNightLight, mSkydomeRenderer.NightIntensity, ref mSHLerpedLight);
            // The directional light used by objects, particles and the reflection clear colour
            // takes its values from the blended SH light. Keep this after the lerp, or it lags one
            // frame behind the terrain lighting.
            mDirectionalLight.AmbientIntensity = mSHLerpedLight.ShadowBrightness;
            mDirectionalLight.LightColor = mSHLerpedLight.LightColor;
            mDirectionalLight.ShadowColor = mSHLerpedLight.ShadowColor;
            mDirectionalLight.LightDirection = mSkydomeRenderer.LightVector;
            // Update is called only after every light field is assigned, so anything it derives
            // sees this frame's values.
            mDirectionalLight.Update();

            // update FMOD system
            mFMODSystem.update();
            
        }

        #endregion
    }
}
