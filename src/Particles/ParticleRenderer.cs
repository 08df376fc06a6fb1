using System;
using System.Collections;
using System.Drawing;               	//For Color
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Helpers;
using DaltaVia.Game;
using DaltaVia.Terrain;

namespace DaltaVia.Particles
{
    /// <summary>
    /// Manages the rendering of particle emitters
    /// </summary>
    public class ParticleRenderer : DeviceUser, IRenderer, IReflectionRenderer
    {
        /// <summary>
        /// The camera used by this renderer
        /// </summary>
        private GameCamera mCamera = null;
        /// <summary>
        /// The current device
        /// </summary>
        private Device mDevice = null;

        /// <summary>
        /// Height of the water
        /// </summary>
        private float mWaterHeight = 0;

        /// <summary>
        /// Heightmap used to get heights for emitters
        /// </summary>
        private HeightMap mHeightMap = null;
        /// <summary>
        /// Heightmap used to get heights for emitters
        /// </summary>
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

        /// <summary>
        /// The complete list of emitters
        /// </summary>
        private ArrayList mEmitters = null;

        /// <summary>
        /// The basepath of the particle files
        /// </summary>
        string mParticlePath;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="framework"></param>
        /// <param name="camera">Camera to use</param>
        public ParticleRenderer(Framework framework, GameCamera camera, string particlePath) : base(framework)
        {
            mCamera = camera;
            mParticlePath = particlePath;
            mEmitters = new ArrayList();
        }

        public void LoadTerrainEmitters()
        {
            // The reader calls AddTerrainEmitter, which needs mDevice, the heightmap and the
            // terrain parameters already set.
            TerrainEmittersReader terrainReader = new TerrainEmittersReader(mParticlePath + "terrainEmitters.xml", this);
        }

        /// <summary>
        /// Adds an emitter to the current list
        /// </summary>
        /// <param name="posFrom">Where this emitter starts</param>
        /// <param name="posTo">Where this emitter ends</param>
        /// <param name="startTime">Time until emitter starts</param>
        /// <param name="endTime">Time until emitter ends (-1 for infinity)</param>
        /// <param name="emitterFile">The path to the XML file containing the emitter settings</param>
        public void AddTerrainEmitter(Vector3 posFrom, Vector3 posTo, float startTime, float endTime, string emitterFile)
        {
            // Convert points using heightmap to get the height of the terrain
            float x = posFrom.X;
            float z = posFrom.Z;
            // Same centring as for static objects: cell * WidthScale - size * WidthScale / 2.
            posFrom.X = x * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2;
            posFrom.Z = z * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2;
            // Y = -1 means snap to the terrain height at that cell. Any other Y is scaled by
            // HeightScale like a map height.
            if (posFrom.Y == -1)
            {
                posFrom.Y = mHeightMap.GetHeightFloat(x, z) * mTerrainParameters.HeightScale;
            }
            else
            {
                posFrom.Y = posFrom.Y * mTerrainParameters.HeightScale;
            }
            x = posTo.X;
            z = posTo.Z;
            posTo.X = x * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2;
            posTo.Z = z * mTerrainParameters.WidthScale - (mHeightMap.size * mTerrainParameters.WidthScale) / 2;
            if (posTo.Y == -1)
            {
                posTo.Y = mHeightMap.GetHeightFloat(x, z) * mTerrainParameters.HeightScale;
            }
            else
            {
                posTo.Y = posTo.Y * mTerrainParameters.HeightScale;
            }

            ParticleEmitter emitter = new ParticleEmitter(mFramework, mDevice, posFrom, posTo, startTime, endTime, mParticlePath, emitterFile);
            AddEmitter(emitter);
        }

        /// <summary>
        /// Adds an emitter to the current list
        /// </summary>
        /// <param name="emitter">Emitter to add</param>
        public void AddEmitter(ParticleEmitter emitter)
        { // Add the emitter to the list of emitters
            mEmitters.Add(emitter);
        }
        /// <summary>
        /// Removes an emitter from the current list
        /// </summary>
        /// <param name="emitter">Emitter to remove</param>        
        public void RemoveEmitter(ParticleEmitter emitter)
        { // Remove the emitter from the list of emitters
            mEmitters.Remove(emitter);
        }

        protected override void OnCreateDevice(object sender, DeviceEventArgs e)
        {
            UseCreatedDevice(e.Device);
        }
        protected override void OnLostDevice(object sender, EventArgs e)
        { }
        protected override void OnResetDevice(object sender, DeviceEventArgs e)
        {
            mDevice = e.Device;
        }
        protected override void OnDestroyDevice(object sender, EventArgs e)
        {
            // The vertex buffers are released and the emitters dropped; UseCreatedDevice loads the
            // terrain emitters again on the next device.
            foreach (ParticleEmitter emitter in mEmitters)
            {
                emitter.DisposeVertexBuffer();
            }
            mEmitters.Clear();
        }
        public override void UseCreatedDevice(Device device)
        {
            mDevice = device;
            
            LoadTerrainEmitters();
        }

        /// <summary>
        /// Refresh all the particles within the emitters
        /// </summary>
        /// <param name="elapsedTime">Time elapsed since last render</param>
        /// <param name="frustum">ViewFrustum to use during rendering. This renderer
        ///                       will store the visible emitters so it can easily 
        ///                       perform visibility culling here</param>

        public void Update(float elapsedTime, ViewFrustum frustum)
        {
            // For each emitter
            for (int i = 0; i < mEmitters.Count; i++)
            {
                // Dead emitters are removed while iterating, so i-- keeps the next emitter from
                // being skipped.
                ParticleEmitter emitter = (ParticleEmitter)mEmitters[i];
                // -- if it is alive, update the emitter. Also the update should check visibility
                if (emitter.IsAlive())
                {
                    emitter.Update(elapsedTime, frustum);
                }
                else
                {
                    // -- if it is death remove it + dispose VB
                    emitter.DisposeVertexBuffer();
                    mEmitters.Remove(emitter);
                    i--;
                }
            }
        }
        /// <summary>
        /// Renders all visible emitters to the screen
        /// </summary>
        /// <param name="device">Device to render to</param>
        /// <param name="elapsedTime">Time elapsed since last frame</param>
        /// <param name="dirLight">Directional light in use</param>
        public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
        {
            device.Transform.World = Matrix.Identity;
            device.Transform.View = mCamera.ViewMatrix;
            device.Transform.Projection = mCamera.ProjectionMatrix;

            // Normal pass uses visibility computed in Update against the real camera.
            return RenderShared(device, elapsedTime, dirLight, true);
        }
        /// <summary>
        /// Renders all visible emitters to the reflection map
        /// </summary>
        /// <param name="device">Device to render to</param>
        /// <param name="elapsedTime">Time elapsed since last frame</param>
        /// <param name="dirLight">Directional light in use</param>
        public int RenderReflection(Device device, float elapsedTime, DirectionalLight dirLight)
        {
            Matrix mat = Matrix.Identity;
            Plane plane = new Plane(0, 1, 0, -mWaterHeight);
            mat.Reflect(plane);
            Matrix matView = mat * mCamera.ViewMatrix;

            device.Transform.World = Matrix.Identity;
            device.Transform.View = matView;
            device.Transform.Projection = mCamera.ProjectionMatrix;

            // Reflection ignores culling because the stored visibility belongs to the unreflected
            // view.
            return RenderShared(device, elapsedTime, dirLight, false);
        }
        /// <summary>
        /// Sets the height of the water
        /// </summary>
        /// <param name="value">Height of the water</param>
        public void SetWaterHeight(float value)
        {
          mWaterHeight = value;
        }
        
        /// <summary>
        /// Shared rendering function
        /// </summary>
        public int RenderShared(Device device, float elapsedTime, DirectionalLight dirLight, bool withCulling)
        {
            int nrPolys = 0;
            // Set the render state for the particles
            device.RenderState.ZBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            // Additive blending makes overlapping particles brighter, and faded-to-black particles
            // disappear. Z writes are off so sprites do not hide each other, but depth testing
            // still applies.
            device.RenderState.DestinationBlend = Blend.One;
            device.RenderState.Lighting = false;

            // Enable Point Sprites and Scaling
            device.RenderState.PointSpriteEnable = true;
            device.RenderState.PointScaleEnable = true;

            // Point size no longer is constant
            device.RenderState.PointSizeMin = 0.0f;
            // With A = B = 0 and C = 1, the point size shrinks in proportion to distance from the
            // camera.
            device.RenderState.PointScaleA = 0.0f; // attenuation constant (a) = 0;
            device.RenderState.PointScaleB = 0.0f; //attenuation constant (b) = 0;
            device.RenderState.PointScaleC = 1.0f; //attenuation constant (c) = 1;

            // Setup vertexformat for rendering
            device.VertexFormat = PointVertex.Format;

            // Go over all emitters, gather particles and render them to the buffer
            foreach(ParticleEmitter emitter in mEmitters)
            {
              if (emitter.IsActive())
              {
                if (emitter.IsVisible() || !withCulling)
                {
                // Allocate buffer for a batch of sprites
                // * make sure this buffer is AT LEAST the amount of particles per emitter
                PointVertex[] points = new PointVertex[emitter.List.Count];

                // Select the particle texture  
                device.SetStreamSource(0, emitter.VertexBuffer ,0);
                device.SetTexture(0, emitter.Texture);
                
                // Loop through the particle system
                // -- render live particles to the buffer
                int i = 0;
                foreach (Particle part in emitter.List)
                {
                  // Particles that are not started or are dead keep a zeroed slot, at the origin
                  // with colour 0. They are still drawn, but add nothing under additive blending.
                  if (part.IsStarted && part.IsAlive)
                  {
                    device.RenderState.PointSize = part.Size;
                    points[i].v = part.Position;
                    points[i].color = part.DiffuseColor.ToArgb();
                    points[i].size = part.Size;
                  }
                  // Advances for every particle, keeping slot i tied to particle i.
                  i++;
                }

                // Render the sprites
                emitter.VertexBuffer.SetData(points, 0, LockFlags.None);
                device.DrawPrimitives(PrimitiveType.PointList, 0, emitter.List.Count);
                // Counts two triangles per sprite for the statistics, including slots that are not
                // live.
                nrPolys += emitter.List.Count * 2;
                }
              }
            }
            // Restore states
            device.RenderState.PointSpriteEnable = false;
            device.RenderState.PointScaleEnable = false;
            device.RenderState.ZBufferWriteEnable = true;
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.Lighting = true;

            return nrPolys;
        }
    } // class
} // namespace
