using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DaltaVia.Helpers
{
	/// <summary>
	/// The scene's directional light (the sun or moon) and the orthographic light view the shadow
	/// maps are rendered and looked up with. LightDirection is the direction the light travels, from
	/// the light into the scene.
	/// </summary>
	public class DirectionalLight
	{
		#region Private variables
		private float mAmbientIntensity;
		private ColorValue mLightColor;
		private ColorValue mShadowColor;
		private Vector3 mLightDirection;

		/// <summary>
		/// The terrain is centred on the origin in X and Z and reaches from 0 to its height in Y.
		/// </summary>
		private float mTerrainWidth;
		private float mTerrainHeight;
		private int mShadowMapSize;
		/// <summary>
		/// Lowest Y of the unit vector from the terrain towards the light, so a low or set sun still
		/// casts shadows from high enough above.
		/// </summary>
		private float mMinLightY;

		private Matrix mMatLightViewProjection = Matrix.Identity;
		private Matrix mMatScaleBias = Matrix.Identity;
		private float mNearPlane = 1.0f;
		private float mFarPlane = 2.0f;
		#endregion

		#region Constructor
		public DirectionalLight(float ambientIntensity, ColorValue lightColor, Vector3 lightDirection,
			float terrainWidth, float terrainHeight, int shadowMapSize, float minLightY)
		{
			mAmbientIntensity = ambientIntensity;
			mLightColor = lightColor;
			// Until the caller sets it, the shadow is the light dimmed to the ambient intensity.
			mShadowColor = new ColorValue(lightColor.Red * ambientIntensity, lightColor.Green * ambientIntensity,
				lightColor.Blue * ambientIntensity, lightColor.Alpha);
			mLightDirection = lightDirection;

			mTerrainWidth = terrainWidth;
			mTerrainHeight = terrainHeight;
			mShadowMapSize = shadowMapSize;
			mMinLightY = minLightY;

			// Texture space: x * 0.5 + 0.5 and -y * 0.5 + 0.5, plus half a texel so a lookup hits
			// the centre of the texel the shadow map pass wrote.
			float texelOffset = (mShadowMapSize > 0) ? 0.5f / (float)mShadowMapSize : 0.0f;
			mMatScaleBias = Matrix.Identity;
			mMatScaleBias.M11 = 0.5f;
			mMatScaleBias.M22 = -0.5f;
			mMatScaleBias.M41 = 0.5f + texelOffset;
			mMatScaleBias.M42 = 0.5f + texelOffset;

			Update();
		}
		#endregion

		#region Properties
		public float AmbientIntensity
		{
			get { return mAmbientIntensity; }
			set { mAmbientIntensity = value; }
		}

		public ColorValue LightColor
		{
			get { return mLightColor; }
			set { mLightColor = value; }
		}

		public ColorValue ShadowColor
		{
			get { return mShadowColor; }
			set { mShadowColor = value; }
		}

		public Vector3 LightDirection
		{
			get { return mLightDirection; }
			set { mLightDirection = value; }
		}

		/// <summary>
		/// Light view times orthographic projection; valid after Update.
		/// </summary>
		public Matrix MatLightViewProjection
		{
			get { return mMatLightViewProjection; }
		}

		/// <summary>
		/// Maps the light's clip space to shadow map texture coordinates.
		/// </summary>
		public Matrix MatScaleBias
		{
			get { return mMatScaleBias; }
		}

		public float NearPlane
		{
			get { return mNearPlane; }
		}

		public float FarPlane
		{
			get { return mFarPlane; }
		}
		#endregion

		#region Update
		/// <summary>
		/// Builds the light's view and orthographic projection from the current LightDirection, so
		/// the whole terrain fits into the shadow map.
		/// </summary>
		public void Update()
		{
			// Unit vector from the terrain towards the light.
			Vector3 toLight = -mLightDirection;
			if (toLight.LengthSq() < 1e-12f)
				toLight = new Vector3(0.0f, 1.0f, 0.0f);
			toLight.Normalize();

			// Raise the light to the minimum height, keeping its horizontal heading.
			float minY = Math.Min(mMinLightY, 1.0f);
			if (toLight.Y < minY)
			{
				Vector3 horizontal = new Vector3(toLight.X, 0.0f, toLight.Z);
				if (horizontal.LengthSq() < 1e-12f)
					toLight = new Vector3(0.0f, 1.0f, 0.0f);
				else
					toLight = Vector3.Normalize(horizontal) * (float)Math.Sqrt(1.0f - minY * minY) + new Vector3(0.0f, minY, 0.0f);
			}

			// Bounding sphere of the terrain box; the eye stands two radii away, leaving a radius
			// of room above the terrain for objects that stand higher than it.
			float halfWidth = mTerrainWidth * 0.5f;
			Vector3 center = new Vector3(0.0f, mTerrainHeight * 0.5f, 0.0f);
			float radius = Math.Max(1.0f, new Vector3(halfWidth, center.Y, halfWidth).Length());
			Vector3 eye = center + toLight * (2.0f * radius);
			Vector3 up = (Math.Abs(toLight.Y) < 0.99f) ? new Vector3(0.0f, 1.0f, 0.0f) : new Vector3(0.0f, 0.0f, 1.0f);
			Matrix matView = Matrix.LookAtLH(eye, center, up);

			// Extent of the terrain box's corners in light view space.
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = Vector3.TransformCoordinate(new Vector3(
					((i & 1) == 0) ? -halfWidth : halfWidth,
					((i & 2) == 0) ? 0.0f : mTerrainHeight,
					((i & 4) == 0) ? -halfWidth : halfWidth), matView);
				min = Vector3.Minimize(min, corner);
				max = Vector3.Maximize(max, corner);
			}

			// Everything within the sphere lies at least one radius in front of the eye; a flat
			// terrain still gets a usable projection.
			mNearPlane = 1.0f;
			mFarPlane = max.Z + 1.0f;
			mMatLightViewProjection = matView * Matrix.OrthoOffCenterLH(min.X, Math.Max(max.X, min.X + 1.0f),
				min.Y, Math.Max(max.Y, min.Y + 1.0f), mNearPlane, mFarPlane);
		}
		#endregion
	}
}
