/*
 * Renders a sky dome and a billboarded sun, and advances a day–night cycle that the rest of the
 * game reads through the properties. The constructor loads the parameters and the two colour
 * strips, derives the horizon pitches and angular rates, and builds the geometry arrays.
 * UseCreatedDevice then uploads those arrays into buffers and loads the effect and textures, while
 * the reset and lost handlers create and dispose the render-target cube map. Each frame, Update
 * must run before Render or RenderCubeMap, because it sets the sun angles, colours and time of day
 * that they send to the shader.
 */
using System;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using DaltaVia.Managers;
using DaltaVia.Game;
using DaltaVia.Helpers;

namespace DaltaVia.Skydome
{
    public partial class SkydomeRenderer : DeviceUser, IRenderer
    {
        private Device mDevice = null;
        private Effect mEffect = null; //Effect that encapsulates the Skydome shader
        private Texture mSkydomeMap = null; //Original horizon color map
        private Texture mSunMask = null; //Original sun color map
        private VertexDeclaration mVertexDeclaration = null;
        private VertexBuffer mVertexBuffer = null;
        private IndexBuffer mIndexBuffer = null;
        private GameCamera mCamera = null;
        private SkydomeParameters mParameters = null;
        private string mSkydomePath = null;
        private int mNumVertices;
        private int mNumFaces;
        private int mNumIndices;
        private int mNumSunVertices;
        private int mNumSunFaces;
        private SkydomeVertex[] mVertices = null;
        private int[] mIndices = null;
        private VertexBuffer mSunVertexBuffer = null;
        private SunVertex[] mSunVertices = null;
        private VertexDeclaration mSunVertexDeclaration = null;
        /// <summary>
        /// Fraction of a full sun revolution in [0, 1), set by Update from mSunZenith; it is used
        /// both as the shader's timeOfDay and as the horizontal position in the two colour strips.
        /// </summary>
        private float mTimeOfDay;
        /// <summary>
        /// Sun yaw in radians, advanced by Update and kept below 2π there; SunYaw returns it, and
        /// the SunZenith setter takes degrees.
        /// </summary>
        private float mSunZenith;
        private float mSunPitch;
        /// <summary>
        /// Radians of yaw per unit of DayLenght or NightLenght; Update multiplies elapsedTime by
        /// 1000 before applying them.
        /// </summary>
        private float mSunChangePerMsDay;
        private float mSunChangePerMsNight;
        private Vector3 mSunVector;
        private Bitmap mSunMap;
        private ColorValue mSunColor;
        private Bitmap mHorizonMap;
        private ColorValue mHorizonColor;
        private float mNightIntensity;
        private bool mIsSunFullBelowHorizon;
        private bool mIsSunCenterBelowHorizon;
        /// <summary>
        /// Pitch thresholds, positive downwards; Update compares mSunPitch against them to set the
        /// two below-horizon flags.
        /// </summary>
        private float mSunFullBelowHorizonPitch;
        private float mSunCenterBelowHorizonPitch;
        private RenderToEnvironmentMap mRenderToEnvMap = null;
        private CubeTexture mCubeMap = null;
        private Matrix mMatCubeMapProj;
        private Matrix mMatCubeMapWorld;

        public Vector3 LightVector
        {
            get { return mSunVector; }
        }

        public float SunYaw
        {
            get { return mSunZenith; }
        }

        public float SunPitch
        {
            get { return mSunPitch; }
        }

        /// <summary>
        /// Takes degrees and stores radians, so 90 becomes π/2. A negative value is not wrapped by
        /// Update, which only subtracts 2π.
        /// </summary>
        public float SunZenith
        {
            set { mSunZenith = value * (float)Math.PI / 180.0f; }
        }

        public ColorValue LightColor
        {
            get { return mSunColor; }
        }

        public ColorValue HorizonColor
        {
            get { return mHorizonColor; }
        }

        public float NightIntensity
        {
            get { return mNightIntensity; }
        }

        /// <summary>
        /// Reports the full-below flag, which is set only once the sun's top edge is past the
        /// horizon as well as its centre.
        /// </summary>
        public bool IsSunBelowHorizon
        {
            get { return mIsSunFullBelowHorizon; }
        }

        public bool IsSunCenterBelowHorizon
        {
            get { return mIsSunCenterBelowHorizon; }
        }

        public float SunBelowHorizonPitch
        {
            get { return mSunFullBelowHorizonPitch; }
        }

        public float SunCenterBelowHorizonPitch
        {
            get { return mSunCenterBelowHorizonPitch; }
        }

        public CubeTexture CubeMap
        {
            get { return mCubeMap; }
        }

        #region Structures

        //The skydome vertices provides an Albedo (diffuse color) texture
        //coordinates, plus vertex normal for lighting
        public struct SkydomeVertex
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TexCoord;


            public static VertexElement[] VertexElements
            { //Vertex Element array that describes this vertex structure
                get
                {
                    // Offsets 0, 12 and 24 follow the field order and sizes (two 12-byte Vector3s,
                    // then a Vector2), so reordering the fields requires changing them.
                    return new VertexElement[] {
                        new VertexElement(
                        0, //Stream #
                        0, //Offset/stride
                        DeclarationType.Float3, //Data type
                        DeclarationMethod.Default, //Processing method
                        DeclarationUsage.Position, //Semantic
                        0), //Semantic usage index
                        new VertexElement(
                        0,
                        12,
                        DeclarationType.Float3, 
                        DeclarationMethod.Default,
                        DeclarationUsage.Normal, 
                        0), 
                         new VertexElement(
                        0,
                        24, 
                        DeclarationType.Float2, 
                        DeclarationMethod.Default,
                        DeclarationUsage.TextureCoordinate, 
                        0), 
                        VertexElement.VertexDeclarationEnd
                    };
                }
            }
        }

        //The sun vertices provide a 'center' and 'offset' values, which are both 
        //used in conjunction with each other to orient the quad to
        //always face the viewer (billboarding)
        public struct SunVertex
        {
            public Vector3 CenterPosition;

            public Vector2 BillboardOffset; //X and Y only, for use in conjunction with 'center'
            public Vector2 TexCoord;


            public static VertexElement[] VertexElements
            {   //Vertex Element array that describes this vertex structure
                get
                {
                    // The billboard offset sits at offset 12 as TEXCOORD0, and the texture
                    // coordinate at 20 as TEXCOORD1, after the 12-byte centre.
                    return new VertexElement[] {
                        new VertexElement(
                        0, //Stream #
                        0, //Offset/stride
                        DeclarationType.Float3, //Data type
                        DeclarationMethod.Default, //Processing method
                        DeclarationUsage.Position, //Semantic
                        0), //Semantic usage index
                        new VertexElement(
                        0,
                        12, //offset
                        DeclarationType.Float2, 
                        DeclarationMethod.Default,
                        DeclarationUsage.TextureCoordinate, 
                        0), //billboard info uses the TEXCOORD0 semantic
                        new VertexElement(
                        0,
                        20, 
                        DeclarationType.Float2, 
                        DeclarationMethod.Default,
                        DeclarationUsage.TextureCoordinate, 
                        1), 
                        VertexElement.VertexDeclarationEnd
                    };
                }
            }
        }

        #endregion


        /// <summary>Create a skydome
        /// </summary>
        public SkydomeRenderer(Framework framework, GameCamera camera, string skydomePath, 
            float horizonHeight, float horizonDistance) : 
            base(framework)
        {
            mCamera = camera; //Set default camera
            mSkydomePath = skydomePath;
            mParameters = new SkydomeParameters(mSkydomePath + "Skydome.xml");
            mSunMap = new Bitmap(mSkydomePath + mParameters.SunMap);
            mHorizonMap = new Bitmap(mSkydomePath + mParameters.SkydomeMap);
            // A 90° field of view with aspect 1 makes each render cover exactly one cube face; the
            // far plane at 1.5 × radius keeps the dome, drawn around the origin, inside the
            // frustum.
            mMatCubeMapProj = Matrix.PerspectiveFovLH((float)Math.PI / 2, 1.0f, 0.5f, (float)(mParameters.SkydomeRadius * 1.5));
            mMatCubeMapWorld = Matrix.Identity;
            mIsSunFullBelowHorizon = false;
            mIsSunCenterBelowHorizon = false;

            #region compute sun full and center below horizon angle
            // Scales the horizon's height from horizonDistance down to the dome radius by similar
            // triangles. For example, radius 100, horizonHeight 10 and horizonDistance 1000 give a
            // height of 1.
            float height = (float)(horizonHeight * mParameters.SkydomeRadius / horizonDistance);
            // Lowering the target by half the sun size gives the angle at which the sun's top edge
            // passes the horizon. Normalising does not change Y/X, so Atan sees the same ratio.
            // With height 1 and SunSize 4, the ratio is -1/100 and the full pitch is about +0.01,
            // while the centre pitch below comes out at about -0.01.
            Vector3 vector = new Vector3((float)mParameters.SkydomeRadius, height - (float)(mParameters.SunSize / 2.0), 0.0f);
            vector = Vector3.Normalize(vector);
            // Pitch is positive below the dome's centre line, so the elevation that Atan gives is
            // negated: a horizon above the centre has a negative pitch. Update compares against
            // these as "greater than means below".
            mSunFullBelowHorizonPitch = -(float)Math.Atan(vector.Y / vector.X);
            vector = new Vector3((float)mParameters.SkydomeRadius, height, 0.0f);
            vector = Vector3.Normalize(vector);
            mSunCenterBelowHorizonPitch = -(float)Math.Atan(vector.Y / vector.X);
            Console.WriteLine("SunFullBelowHorizonPitch: {0} SunCenterBelowHorizonPitch: {1}", 
                mSunFullBelowHorizonPitch, mSunCenterBelowHorizonPitch);
            #endregion

            mSunZenith = 0.0f;
            mSunPitch = 0.0f;
            mNightIntensity = 0.0f;

            // The day arc gets π plus twice the threshold pitch, and the night arc π minus it, so
            // the two sum to 2π and one revolution takes DayLenght + NightLenght. With a threshold
            // of 0.01 and a DayLenght of 600000, the day rate is about 3.1616 / 600000 ≈ 5.3e-6.
            mSunChangePerMsDay = (float)((Math.PI + 2.0 * Math.Abs(mSunFullBelowHorizonPitch)) / mParameters.DayLenght);
            mSunChangePerMsNight = (float)((Math.PI - 2.0 * Math.Abs(mSunFullBelowHorizonPitch)) / mParameters.NightLenght);

            //Calculate numbers of vertices, faces, and indices
            mNumVertices = (mParameters.SkydomeRings + 1) * mParameters.SkydomeSegments;
            // Each ring of segments vertices joined to the next ring forms segments quads of two
            // triangles, and rings + 1 vertex rings give rings bands. With 4 rings and 8 segments,
            // that is 40 vertices, 64 faces and 192 indices.
            mNumFaces = mParameters.SkydomeSegments * mParameters.SkydomeRings * 2;
            mNumIndices = mNumFaces * 3;

            // The sun is one quad, drawn as a two-triangle strip.
            mNumSunVertices = 4;
            mNumSunFaces = 2;

            //Generate the geometry
            GenerateVertices();
            // GenerateNormals reads both mVertices and mIndices, so it must come after index
            // generation; all of this runs in the constructor, so the arrays are ready when
            // InitSkydome uploads them.
            GenerateIndices();
            GenerateNormals();
        }

        protected override void OnCreateDevice(object sender, DeviceEventArgs e)
        {
            // Device creation and the public UseCreatedDevice share one path, so a renderer handed
            // an existing device sets up the same resources.
            UseCreatedDevice(e.Device);
        }

        protected override void OnResetDevice(object sender, DeviceEventArgs e)
        {
            mDevice = e.Device;
            if (mRenderToEnvMap != null)
                mRenderToEnvMap.OnResetDevice();
            // The cube map is a render target in the default pool, which Direct3D does not keep
            // across a device reset; it is therefore rebuilt on every reset and disposed in
            // OnLostDevice, while the managed-pool buffers are left alone.
            mCubeMap = new CubeTexture(mDevice, mParameters.CubeMapResolution, 1, Usage.RenderTarget,
                mFramework.BackBufferSurfaceDescription.Format, Pool.Default);
        }

        /// <summary>
        /// Releases only default-pool resources. RenderCubeMap must not run between this and the
        /// next reset, because mCubeMap is null then.
        /// </summary>
        protected override void OnLostDevice(object sender, EventArgs e)
        {
            if (mCubeMap != null)
            {
                mCubeMap.Dispose();
                mCubeMap = null;
            }
            if (mRenderToEnvMap != null)
                mRenderToEnvMap.OnLostDevice();
        }

        /// <summary>
        /// Releases the buffers, declarations and environment-map helper created in
        /// UseCreatedDevice and InitSkydome, plus the cube map if a lost-device event has not
        /// already freed it.
        /// </summary>
        protected override void OnDestroyDevice(object sender, EventArgs e)
        {

            if (mVertexBuffer != null)
            {
                mVertexBuffer.Dispose();
                mVertexBuffer = null;
            }

            if (mIndexBuffer != null)
            {
                mIndexBuffer.Dispose();
                mIndexBuffer = null;
            }

            if (mSunVertexBuffer != null)
            {
                mSunVertexBuffer.Dispose();
                mSunVertexBuffer = null;
            }

            if (mVertexDeclaration != null)
            {
                mVertexDeclaration.Dispose();
                mVertexDeclaration = null;
            }

            if (mSunVertexDeclaration != null)
            {
                mSunVertexDeclaration.Dispose();
                mSunVertexDeclaration = null;
            }

            if (mRenderToEnvMap != null)
            {
                mRenderToEnvMap.Dispose();
                mRenderToEnvMap = null;
            }

            if (mCubeMap != null)
            {
                mCubeMap.Dispose();
                mCubeMap = null;
            }
        }

        /// <summary>Inits the skydome using external device and parameters, handles effect loading, vertices, faces, and indices
        /// </summary>
        public override void UseCreatedDevice(Device device)
        {
            // mDevice must be set before InitSkydome, which creates its buffers on it.
            mDevice = device;

            InitSkydome();

            ShaderFlags flags = ShaderFlags.None;

            mEffect = EffectManager.GetInstance(mFramework).CreateEffect(mDevice, "Skydome/Skydome.fx", null, flags);

            mVertexDeclaration = new VertexDeclaration(mDevice, SkydomeVertex.VertexElements);

            mSunVertexDeclaration = new VertexDeclaration(mDevice, SunVertex.VertexElements);

            mSkydomeMap = TextureManager.GetInstance(mFramework).LoadTexture(mDevice, mSkydomePath + mParameters.SkydomeMap, 1, Pool.Managed);

            mSunMask = TextureManager.GetInstance(mFramework).LoadTexture(mDevice, mSkydomePath + mParameters.SunMask, 1, Pool.Managed);

            // Uses the same resolution and back-buffer format as the cube map created in
            // OnResetDevice, with a 16-bit depth buffer for drawing into it.
            mRenderToEnvMap = new RenderToEnvironmentMap(mDevice, mParameters.CubeMapResolution, 1, 
                mFramework.BackBufferSurfaceDescription.Format, false, DepthFormat.D16);
        }

        /// <summary> Generates the indices that join the grid of vertices into triangles.
        /// </summary>
        private void GenerateIndices()
        {
            // vertexCount walks the current ring, and nextVertex walks the matching vertex in the
            // next ring, always segments ahead. Both advance together and carry over from one ring
            // into the next.
            int indexCount = 0;
            int vertexCount = 0;
            int nextVertex = mParameters.SkydomeSegments;
            int ringStart = vertexCount;

            mIndices = new int[mNumIndices];

            for (int i = 0; i < mParameters.SkydomeRings; i++)
            {
                ringStart = vertexCount;

                for (int j = 0; j < mParameters.SkydomeSegments; j++)
                {

                    //wrap around triangle segment 
                    if (j == (mParameters.SkydomeSegments - 1))
                    {
                        // The last quad of a ring closes the loop: the vertex after vertexCount is
                        // ringStart, not vertexCount + 1, which would belong to the next ring.
                        // With 8 segments, ring 0 and j = 7, this gives triangles (15, 7, 0) and
                        // (15, 0, 8).
                        mIndices[indexCount] = nextVertex;
                        mIndices[indexCount + 1] = vertexCount;
                        mIndices[indexCount + 2] = ringStart;
                        mIndices[indexCount + 3] = nextVertex;
                        mIndices[indexCount + 4] = ringStart;
                        mIndices[indexCount + 5] = ringStart + mParameters.SkydomeSegments;
                    }
                    else
                    {
                        // The quad between vertexCount, vertexCount + 1 and their counterparts in
                        // the next ring is split into (next, v, v + 1) and (next, v + 1, next +
                        // 1), with the same winding as the wrap case.
                        mIndices[indexCount] = nextVertex;
                        mIndices[indexCount + 1] = vertexCount;
                        mIndices[indexCount + 2] = vertexCount + 1;
                        mIndices[indexCount + 3] = nextVertex;
                        mIndices[indexCount + 4] = vertexCount + 1;
                        mIndices[indexCount + 5] = nextVertex + 1;
                    }

                    indexCount += 6;
                    vertexCount++;
                    nextVertex++;
                }
            }
        }

        /// <summary>Calculates vertex normals for self shadowing using finished vertex and index array
        /// </summary>
        private void GenerateNormals()
        {
            //foreach face
            for (int i = 0; i < mNumIndices; i += 3)
            {
                //compute a face normal from cross of 2 tris sides:
                Vector3 a = mVertices[mIndices[i + 1]].Position - mVertices[mIndices[i + 0]].Position;
                Vector3 b = mVertices[mIndices[i + 2]].Position - mVertices[mIndices[i + 0]].Position;
                // The cross product is left unnormalised, so each triangle contributes in
                // proportion to its area, and its direction follows the index winding set by
                // GenerateIndices.
                Vector3 normal = Vector3.Cross(a, b);
                
                // Every triangle touching a vertex adds to its normal, including the triangles
                // across the ring seam, so the seam is shaded smoothly.
                mVertices[mIndices[i + 0]].Normal += normal;
                mVertices[mIndices[i + 1]].Normal += normal;
                mVertices[mIndices[i + 2]].Normal += normal;
            }
            //normalize all vertex normals
            for (int i = 0; i < mNumVertices; i++)
            {
                // Turns the accumulated sums into unit normals.
                mVertices[i].Normal.Normalize();
            }
        }

        private void InitSkydome()
        {

            // Direct3D keeps managed-pool buffers across device resets, so these are released only
            // in OnDestroyDevice; indices are 32-bit ints.
            mVertexBuffer = new VertexBuffer(typeof(SkydomeVertex),
                mNumVertices, mDevice, Usage.WriteOnly, VertexFormats.None, Pool.Managed);

            mIndexBuffer = new IndexBuffer(typeof(int),
                mNumIndices, mDevice, Usage.WriteOnly, Pool.Managed);

            // Copies the vertex and index arrays built in the constructor.
            mVertexBuffer.SetData(mVertices, 0, LockFlags.None);
            mIndexBuffer.SetData(mIndices, 0, LockFlags.None);

            mSunVertexBuffer = new VertexBuffer(typeof(SunVertex), 
                mNumSunVertices, mDevice, Usage.WriteOnly, VertexFormats.None, Pool.Managed);

            // Uploads the four sun billboard vertices from mSunVertices.
            mSunVertexBuffer.SetData(mSunVertices, 0, LockFlags.None);
      
        }

        public int RenderCubeMap()
        {
            int prims = 0;

            // Renders the dome from the origin into each of the six faces. mCubeMap must exist, so
            // this may run only after a device reset and before the device is lost.
            mRenderToEnvMap.BeginCube(mCubeMap);
            {
                for (int i = 0; i < 6; i++)
                {
                    // The cast relies on CubeMapFace numbering its six faces 0 to 5.
                    mRenderToEnvMap.Face((CubeMapFace)i, 0);
                    
                    Matrix matView = CreateMatCubeMapView((CubeMapFace)i);
                
                    // The sun is left out of the cube map, and the identity world matrix centres
                    // the dome on the origin rather than on the camera. The total comes to six
                    // times mNumFaces.
                    prims += this.RenderShared(this.mDevice, this.mMatCubeMapWorld, matView, this.mMatCubeMapProj, false);
                }
            }
            mRenderToEnvMap.End(0);
            return prims;
        }

        /// <summary>
        /// The eye sits at the origin and looks down each axis. The X and Z faces use +Y as up,
        /// while the Y faces, whose view axis is parallel to Y, use -Z and +Z instead.
        /// </summary>
        private Matrix CreateMatCubeMapView(CubeMapFace face)
        {
            Vector3 eye = new Vector3(0.0f, 0.0f, 0.0f);
            Vector3 at = new Vector3(0.0f, 0.0f, 0.0f);
            Vector3 up = new Vector3(0.0f, 0.0f, 0.0f);

            switch (face)
            {
                case CubeMapFace.PositiveX:
                    at = new Vector3(1.0f, 0.0f, 0.0f);
                    up = new Vector3(0.0f, 1.0f, 0.0f);
                    break;

                case CubeMapFace.NegativeX:
                    at = new Vector3(-1.0f, 0.0f, 0.0f);
                    up = new Vector3(0.0f, 1.0f, 0.0f);
                    break;

                case CubeMapFace.PositiveY:
                    at = new Vector3(0.0f, 1.0f, 0.0f);
                    up = new Vector3(0.0f, 0.0f, -1.0f);
                    break;

                case CubeMapFace.NegativeY:
                    at = new Vector3(0.0f, -1.0f, 0.0f);
                    up = new Vector3(0.0f, 0.0f, 1.0f);
                    break;

                case CubeMapFace.PositiveZ:
                    at = new Vector3(0.0f, 0.0f, 1.0f);
                    up = new Vector3(0.0f, 1.0f, 0.0f);
                    break;

                case CubeMapFace.NegativeZ:
                    at = new Vector3(0.0f, 0.0f, -1.0f);
                    up = new Vector3(0.0f, 1.0f, 0.0f);
                    break;
            }
            return Matrix.LookAtLH(eye, at, up);
        }

        /// <summary>
        /// Advances the sun by elapsedTime, then recomputes pitch, the below-horizon flags, night
        /// intensity, colours and the light vector, in that order because each step uses the result
        /// of the one before.
        /// </summary>
        public void Update(float elapsedTime, ViewFrustum frustum)
        {
            float pi = (float)Math.PI;
            float twopi = 2.0f * pi;
            float halfpi = 0.5f * pi;

            // The flag from the previous Update picks the rate, so the switch between day and
            // night speed lags one call behind the crossing.
            if (mIsSunFullBelowHorizon)
            {
                mSunZenith = mSunZenith + mSunChangePerMsNight * elapsedTime * 1000;
            }
            else
            {
                mSunZenith = mSunZenith + mSunChangePerMsDay * elapsedTime * 1000;
            }
            // Keeps the yaw in [0, 2π), so mTimeOfDay stays in [0, 1).
            while (mSunZenith >= twopi)
            {
                mSunZenith -= twopi;
            }
            // Pitch follows the negated sine of the yaw and spans -π/2 to π/2. Yaw 0 gives 0, yaw
            // π/2 gives -π/2 (highest, since negative is up) and yaw 3π/2 gives +π/2.
            float angle = -(float)Math.Sin(mSunZenith);
            mSunPitch = angle * halfpi;

            if (mSunPitch > mSunFullBelowHorizonPitch)
            {
                // Night intensity is the same -sin value, so it rises to 1 when the sun is lowest.
                // With an angle of 0.5, the pitch is about 0.785, past a threshold of 0.01, and
                // the intensity is 0.5.
                mNightIntensity = angle;
                mIsSunFullBelowHorizon = true;
            }
            else
            {
                mNightIntensity = 0.0f;
                mIsSunFullBelowHorizon = false;
            }

            if (mSunPitch > mSunCenterBelowHorizonPitch)
            {
                mIsSunCenterBelowHorizon = true;
            }
            else
            {
                mIsSunCenterBelowHorizon = false;
            }

            mTimeOfDay = mSunZenith / twopi;

            //get a value between 0.0 abd 1.0
            //that indicates the time of day

            #region Interpolate Sun Blend value
            
            //first calculate the value from the map
            //Position ranges inside [0.0f - mSunMap.Width.0f)
            float posSun = mTimeOfDay * mSunMap.Width;

            // Ceiling and floor pick the texels on either side; when posSun is a whole number they
            // coincide and the blend factor is 0.
            float nextSun = (float)Math.Ceiling(posSun);
            float prevSun = (float)Math.Floor(posSun);

            // A ceiling equal to Width wraps to texel 0, so the end of the cycle blends back into
            // the start. With Width 256 and time 0.999, posSun is 255.74, next becomes 0, prev is
            // 255 and the factor is 0.74.
            if (nextSun >= mSunMap.Width)
            {
                nextSun = 0;
            }
            else if (nextSun < 0)
            {
                nextSun = mSunMap.Width - 1;
            }

            if (prevSun < 0)
            {
                prevSun = mSunMap.Width - 1;
            }
            else if (prevSun >= mSunMap.Width)
            {
                prevSun = 0;
            }

            // The fraction is measured from prevSun, so wrapping nextSun to 0 does not change it.
            float sunLerp = (posSun - prevSun);

            // The sun strip is read along its top row, row 0.
            System.Drawing.Color sunNextColor = mSunMap.GetPixel((int)nextSun, 0);
            System.Drawing.Color sunPrevColor = mSunMap.GetPixel((int)prevSun, 0);

            System.Drawing.Color sampledColorSun = ColorOperator.Lerp(sunPrevColor, sunNextColor, sunLerp);

            mSunColor = ColorValue.FromColor(sampledColorSun);
            #endregion

            #region Interpolate Horizon Color
            //first calculate the value from the map
            //Position ranges inside [0.0f - mHorizonMap.Width.0f)
            float posHorizon = mTimeOfDay * mHorizonMap.Width;

            float nextHorizon = (float)Math.Ceiling(posHorizon);
            float prevHorizon = (float)Math.Floor(posHorizon);

            if (nextHorizon >= mHorizonMap.Width)
            {
                nextHorizon = 0;
            }
            else if (nextHorizon < 0)
            {
                nextHorizon = mHorizonMap.Width - 1;
            }

            if (prevHorizon < 0)
            {
                prevHorizon = mHorizonMap.Width - 1;
            }
            else if (prevHorizon >= mHorizonMap.Width)
            {
                prevHorizon = 0;
            }

            float horizonLerp = (posHorizon - prevHorizon);

            // The horizon colour comes from the bottom row of the sky map.
            System.Drawing.Color horizonNextColor = mHorizonMap.GetPixel((int)nextHorizon, mHorizonMap.Height - 1);
            System.Drawing.Color horizonPrevColor = mHorizonMap.GetPixel((int)prevHorizon, mHorizonMap.Height - 1);

            System.Drawing.Color sampledColorHorizon = ColorOperator.Lerp(horizonPrevColor, horizonNextColor, horizonLerp);

            mHorizonColor = ColorValue.FromColor(sampledColorHorizon);
            #endregion


            #region Calculate light vector
            //Assign values pitch(sunPitch) and yaw(sunZenith) changes
            //to variables for easy reading of what the hell is going on.
            float currentPitch = mSunPitch;
            float currentYaw = mSunZenith;

            //Make sure we don't go into the negative side of the sky
            if (currentPitch < 0.0f)
            {
                // Mirrors a pitch above the centre line, which is negative, to a positive value,
                // so the signs of the vector components come from the yaw alone.
                currentPitch = -currentPitch;
            }

            //Do the trig that will calculate where our sun is in this sky
            float cosCurrentPitch = (float)Math.Cos(currentPitch);
            float sinCurrentPitch = (float)Math.Sin(currentPitch);

            // The resulting vector has unit length, since cos²p·sin²y + sin²p·sin²y + cos²y = 1.
            // At yaw 0 it is (0, 0, -1).
            float cosCurrentYaw = (float)Math.Cos(currentYaw);
            float sinCurrentYaw = (float)Math.Sin(currentYaw);

            //This calculates our sun vector
            mSunVector.X = -cosCurrentPitch * sinCurrentYaw;
            mSunVector.Y = -sinCurrentPitch * sinCurrentYaw;
            mSunVector.Z = -cosCurrentYaw;
            #endregion
        }

        public int Render(Microsoft.DirectX.Direct3D.Device device, float elapsedTime, DirectionalLight dirLight)
        {
            // Translates the dome by the camera's X and Z but not Y, so the sky stays centred
            // horizontally on the viewer at a fixed height.
            Matrix matWorld = Matrix.Translation(mCamera.EyeLocation.X, 0, mCamera.EyeLocation.Z);
            Matrix matView = mCamera.ViewMatrix;
            Matrix matProj = mCamera.ProjectionMatrix;

            // The sun is skipped once it is fully below the horizon.
            return this.RenderShared(device, matWorld, matView, matProj, !mIsSunFullBelowHorizon);
        }


        private int RenderShared(Device device, Matrix matWorld, Matrix matView, Matrix matProj, bool renderSun)
        {
            Matrix matWorldViewProj;
            Matrix matSun;
            Matrix matWorldView;

            // The sun quad is rotated by the current yaw and pitch before the world translation.
            // Its world-view matrix and the projection are passed to the shader separately.
            matSun = Matrix.RotationYawPitchRoll(mSunZenith, mSunPitch, 0) * matWorld;
            matWorldViewProj = matWorld * matView * matProj;

            matWorldView = matSun * matView;

            // Depth writes stay off for the whole sky, so nothing drawn later is hidden by it; the
            // end of this method turns them back on unconditionally.
            device.RenderState.ZBufferWriteEnable = false;
            device.VertexDeclaration = mVertexDeclaration; //Let device know the vertex structure
            device.Indices = mIndexBuffer;
            device.SetStreamSource(0, mVertexBuffer, 0);

            mEffect.Technique = "RenderSkydome";
            mEffect.SetValue("matWorldViewProj", matWorldViewProj); //Send it over
            mEffect.SetValue("timeOfDay", mTimeOfDay);
            mEffect.SetValue("AlbedoTexture", mSkydomeMap); //Albedo map

            // Runs every pass that the technique declares, with numPass returned by Begin.
            int numPass = mEffect.Begin(FX.None);

            for (int i = 0; i < numPass; i++)
            {
                mEffect.BeginPass(i);

                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mNumVertices, 0, mNumFaces);

                mEffect.EndPass();
            }

            mEffect.End();


            if (renderSun)
            {
                // Source-alpha blending is used for the sun quad. Afterwards only AlphaBlendEnable
                // is switched off again; the blend factors stay as set.
                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.SourceBlend = Blend.SourceAlpha;
                device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

                device.VertexDeclaration = mSunVertexDeclaration;
                device.SetStreamSource(0, mSunVertexBuffer, 0);

                mEffect.Technique = "RenderSun";
                mEffect.SetValue("matWorld", matSun);
                mEffect.SetValue("matWorldView", matWorldView);
                mEffect.SetValue("matProj", matProj);
                mEffect.SetValue("SunMask", mSunMask);
                mEffect.SetValue("sunColor", mSunColor);

                numPass = mEffect.Begin(FX.None);

                for (int i = 0; i < numPass; i++)
                {
                    mEffect.BeginPass(i);
                    // Four vertices as a strip give mNumSunFaces = 2 triangles; this call does not
                    // use the bound index buffer.
                    device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, mNumSunFaces);
                    mEffect.EndPass();
                }

                mEffect.End();

                device.RenderState.AlphaBlendEnable = false;
            }
            device.RenderState.ZBufferWriteEnable = true;
            // Returns the number of triangles drawn by this call.
            return renderSun ? mNumFaces + mNumSunFaces : mNumFaces;
        }
    }
}
