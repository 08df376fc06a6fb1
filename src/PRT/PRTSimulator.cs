using System;
using System.Runtime.InteropServices;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using DX9 = Microsoft.DirectX.Direct3D;

namespace DaltaVia.PRT
{
    /// <summary>
    /// Describes a vertex for the simulator
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRTSimulatorVertex
    {
        public Vector3 Position; // The position
        public Vector3 Normal; // The normal
        /// <summary>
        /// A managed array is stored as a reference, so this struct cannot be copied byte-for-byte
        /// into a vertex buffer despite the sequential layout.
        /// </summary>
        public float[] Coefficients;

        private PRTSimulatorVertex(Vector3 position, Vector3 normal)
        {
            Position = position;
            Normal = normal;
            Coefficients = null;
        }

        private PRTSimulatorVertex(Vector3 position, Vector3 normal, float[] coefficients)
        {
            Position = position;
            Normal = normal;
            // Cloned so later edits to the caller's array do not alter this vertex.
            Coefficients = (float[])coefficients.Clone();
        }
    };

    /// <summary>
    /// Describes a vertex for vertex shader rendering
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PRTRenderVertexVSH
    {
        public float[] Coefficients;

        public int SizeInBytes
        {
            get
            {
                int size = 0;

                // Four bytes per float coefficient, e.g. 16 coefficients give 64 bytes; throws if
                // Coefficients is null.
                size += 4 * Coefficients.Length;

                return size;
            }
        }
    };

    /// <summary>
    /// Describes a distant spherical harmonic light
    /// </summary>
    public class SHLight
    {
        public float[] Coefficients; // The SH coefficients
        public ColorValue LightColor; // The color of the light
        public float MaxTheta; // The maximum angle with the axis of the lobe
        public float ScaleFactor; // Useful for scaling the light to match a particular intensity
        public float ScaleStep; // The increments to change the scaling

        public float ShadowBrightness; // Brightness of the shadow compared to the light
        public ColorValue ShadowColor; // Final light color of the shadow

        /// <summary>
        /// Kept private so every change goes through a setter that marks the rotation matrix stale.
        /// </summary>
        private float mYaw;
        private float mPitch;

        public float RotationStep; // The increments to change the spherical harmonic lighting direction
        public float[] RotatedCoefficients; // The rotated SH coefficients

        public float LightFuncInRadius; // Radius of the inner spherical light function
        public float LightFuncOutRadius; // Radius of the outer spherical light function

        public int NumBands; // Number of SH bands

        private bool mRotationHasChanged;
        private Matrix mMatRotation;

        public static float DefaultMaxTheta { get { return ((float)Math.PI / 8); } }
        public static float DefaultLightScale { get { return 25.0f; } }
        public static float DefaultScaleStep { get { return 0.2f; } }
        public static float DefaultRotationStep { get { return 0.1f; } }
        public static float DefaultLightFuncInRadius { get { return 1.0f; } }
        /// <summary>
        /// The outer radius is far smaller than the inner one, giving a narrow bright lobe with
        /// almost no light outside MaxTheta.
        /// </summary>
        public static float DefaultLightFuncOutRadius { get { return 0.015f; } }

        public float Yaw
        {
            get
            {
                return mYaw;
            }

            set
            {
                mYaw = value;
                mRotationHasChanged = true;
            }
        }

        public float Pitch
        {
            get
            {
                return mPitch;
            }

            set
            {
                mPitch = value;
                mRotationHasChanged = true;
            }
        }

        /// <summary>
        /// Initializes a new SHLight
        /// </summary>
        public SHLight(int numBands, float maxTheta, ColorValue lightColor, float scaleFactor,
            float scaleStep, float rotationStep, float lightFuncInRadius, float lightFuncOutRadius)
        {
            NumBands = numBands;
            // An SH expansion of n bands has n*n coefficients, e.g. 4 bands need 16.
            Coefficients = new float[numBands * numBands];
            MaxTheta = maxTheta;
            LightColor = lightColor;
            ScaleFactor = scaleFactor;
            ScaleStep = scaleStep;
            RotationStep = rotationStep;
            RotatedCoefficients = new float[numBands * numBands];

            LightFuncInRadius = lightFuncInRadius;
            LightFuncOutRadius = lightFuncOutRadius;

            // Forces the first UpdateLight to build the matrix from yaw and pitch.
            mRotationHasChanged = true;

            mYaw = 0;
            mPitch = 0;
            mMatRotation = Matrix.RotationYawPitchRoll(0, 0, 0);
        }

        /// <summary>
        /// Scale the light
        /// </summary>
        public void IncreaseScale()
        {
            ScaleFactor += ScaleStep;
        }

        /// <summary>
        /// Descale the light
        /// </summary>
        public void DecreaseScale()
        {
            ScaleFactor -= ScaleStep;

            // Clamped at zero so repeated decreases never give a negative intensity.
            if (ScaleFactor < 0.0f)
            {
                ScaleFactor = 0.0f;
            }
        }

        /// <summary>
        /// Rotates the light around the Y axis
        /// </summary>
        public void IncreaseYaw()
        {
            mYaw += RotationStep;

            // Wraps into (0, 2π] after one step; e.g. 6.25 + 0.1 = 6.35 becomes about 0.067.
            if (mYaw > 2 * Math.PI)
                mYaw -= 2 * (float)Math.PI;

            mRotationHasChanged = true;
        }

        /// <summary>
        /// Rotates the light around the X axis
        /// </summary>
        public void IncreasePitch()
        {
            mPitch += RotationStep;

            if (mPitch > 2 * Math.PI)
                mPitch -= 2 * (float)Math.PI;

            mRotationHasChanged = true;
        }

        /// <summary>
        /// Updates the SH Light 
        /// </summary>
        /// <param name="matInvWorldRot">Inverse world rotation matrix to use for light transform</param>
        public void UpdateLight(Matrix matInvWorldRot)
        {
            if (mRotationHasChanged)
            {
                // The cached matrix is rebuilt only when yaw or pitch changed; the rotation itself
                // runs every call because the world matrix may change.
                mMatRotation = Matrix.RotationYawPitchRoll(mYaw, mPitch, 0);
            }

            // The light's own rotation is applied after the inverse world rotation, putting the
            // light in object space.
            matInvWorldRot = matInvWorldRot * mMatRotation;

            SphericalHarmonics.Rotate(RotatedCoefficients, NumBands, matInvWorldRot, Coefficients);

            mRotationHasChanged = false;
        }

        /// <summary>
        /// The SH light function
        /// </summary>
        /// <param name="theta">angle from the axis about which the light is lobed</param>
        /// <returns>The radius of the light</returns>
        public float LightFunc(float theta)
        {
            // A hard step at MaxTheta: angles below it get the inner radius, all others the outer.
            return (theta < MaxTheta) ? LightFuncInRadius : LightFuncOutRadius;
        }

        /// <summary>
        /// Linearly interpolate two SHLights. Only the coefficients, scale factor and shadow
        /// brightness are interpolated; yaw and pitch are not.
        /// </summary>
        /// <param name="light1">The first light.</param>
        /// <param name="light2">The second light.</param>
        /// <param name="lerpFactor">Value between 0 and 1 (generally)</param>
        /// <param name="lerpedLight">Resultant linearly interpolated light</param>
        public static void LerpSHLight(SHLight light1, SHLight light2, float lerpFactor, ref SHLight lerpedLight)
        {
            // Null lights or arrays, or mismatched coefficient counts, leave lerpedLight untouched
            // with no error.
            if (light1 == null || light2 == null || lerpedLight == null)
                return;

            if (light1.Coefficients == null || light2.Coefficients == null || lerpedLight.Coefficients == null)
                return;

            int light1Length = light1.Coefficients.Length;
            int light2Length = light2.Coefficients.Length;
            int lerpedLightLength = lerpedLight.Coefficients.Length;

            if (light1Length != light2Length || light1Length != lerpedLightLength || light2Length != lerpedLightLength)
                return;
            else
            {
                // Factors outside 0..1 are clamped by copying an endpoint rather than
                // extrapolating.
                if (lerpFactor <= 0.0f)
                {
                    for (int i = 0; i < light1Length; ++i)
                        lerpedLight.Coefficients[i] = light1.Coefficients[i];

                    lerpedLight.ScaleFactor = light1.ScaleFactor;
                    lerpedLight.ShadowBrightness = light1.ShadowBrightness;
                    // Shadow color uses the target light's own LightColor, which is never
                    // interpolated.
                    lerpedLight.ShadowColor = ColorOperator.Scale(lerpedLight.LightColor,
                        lerpedLight.ShadowBrightness);
                }
                else if (lerpFactor >= 1.0f)
                {
                    for (int i = 0; i < light2Length; ++i)
                        lerpedLight.Coefficients[i] = light2.Coefficients[i];

                    lerpedLight.ScaleFactor = light2.ScaleFactor;
                    lerpedLight.ShadowBrightness = light2.ShadowBrightness;
                    lerpedLight.ShadowColor = ColorOperator.Scale(lerpedLight.LightColor,
                        lerpedLight.ShadowBrightness);
                }
                else
                {
                    // Weights sum to one, e.g. factor 0.25 gives 0.75·light1 + 0.25·light2.
                    float complLerpFactor = 1 - lerpFactor;
                    for (int i = 0; i < light1Length; ++i)
                    {
                        lerpedLight.Coefficients[i] = complLerpFactor * light1.Coefficients[i] +
                            lerpFactor * light2.Coefficients[i];
                    }
                    lerpedLight.ScaleFactor = complLerpFactor * light1.ScaleFactor +
                        lerpFactor * light2.ScaleFactor;

                    lerpedLight.ShadowBrightness = complLerpFactor * light1.ShadowBrightness +
                        lerpFactor * light2.ShadowBrightness;

                    lerpedLight.ShadowColor = ColorOperator.Scale(lerpedLight.LightColor,
                        lerpedLight.ShadowBrightness);
                }
            }

            return;
        }

    }
}
