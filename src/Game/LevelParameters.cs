/*
 * Holds tuning values for one level: day and night light settings, PRT sampling, shadow map, fog,
 * bloom fade timing, terrain border movement and sun start position. Most values sit in private
 * fields behind read-only properties, while the fog, bloom fade, terrain border and sun values are
 * public fields that callers can change directly. The constructor hands its file name to
 * LoadFromFile from the IXmlParameter interface.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DaltaVia.Helpers;

namespace DaltaVia.Game
{
	/// <summary>
	/// Level Parameter
	/// </summary>
	public class LevelParameters : IXmlParameter
	{

		#region LightingMod
		
		/// <summary>
		/// Stored in degrees; DayLightMaxTheta converts to radians on each read, so 22.5 degrees
		/// returns 22.5 × π / 180 ≈ 0.3927.
		/// </summary>
		private float mDayLightMaxThetaDegree = 22.5f;
		public float DayLightMaxTheta
		{
			get {return mDayLightMaxThetaDegree * (float)System.Math.PI / 180f;}
		}
		private float mDayLightLightFuncInRadius = 1f;
		public float DayLightLightFuncInRadius
		{
			get {return mDayLightLightFuncInRadius;}
		}
		private float mDayLightLightFuncOutRadius = 0.015f;
		public float DayLightLightFuncOutRadius
		{
			get {return mDayLightLightFuncOutRadius;}
		}
		private float mDayLightLightScale = 1f;
		public float DayLightLightScale
		{
			get {return mDayLightLightScale;}
		}
		private bool mDayLightNormalize = true;
		public bool DayLightNormalize
		{
			get {return mDayLightNormalize;}
		}

		/// <summary>
		/// The night light has its own angle, also stored in degrees and converted by
		/// NightLightMaxTheta in the same way.
		/// </summary>
		private float mNightLightMaxThetaDegree = 22.5f;
		public float NightLightMaxTheta
		{
			get {return mNightLightMaxThetaDegree * (float)System.Math.PI / 180f;}
		}
		private float mNightLightLightFuncInRadius = 0.1f;
		public float NightLightLightFuncInRadius
		{
			get {return mNightLightLightFuncInRadius;}
		}
		private float mNightLightLightFuncOutRadius = 0.1f;
		public float NightLightLightFuncOutRadius
		{
			get {return mNightLightLightFuncOutRadius;}
		}
		private float mNightLightLightScale = 1f;
		public float NightLightLightScale
		{
			get {return mNightLightLightScale;}
		}
		private bool mNightLightNormalize = true;
		public bool NightLightNormalize
		{
			get {return mNightLightNormalize;}
		}
		private bool mNightLightUseDayLightScale = false;
		public bool NightLightUseDayLightScale
		{
			get {return mNightLightUseDayLightScale;}
		}

		private int mPRTSqrtNumSamples = 50;
		public int PRTSqrtNumSamples
		{
			get {return mPRTSqrtNumSamples;}
		}
		private int mPRTNumBands = 6;
		public int PRTNumBands
		{
			get {return mPRTNumBands;}
		}
		private float mPRTEpsilon = 0.01f;
		public float PRTEpsilon
		{
			get {return mPRTEpsilon;}
		}
		private int mShadowMapSize = 2048;
		public int ShadowMapSize
		{
			get {return mShadowMapSize;}
		}
		private float mShadowMapOffset = 0.00005f;
		public float ShadowMapOffset
		{
			get {return mShadowMapOffset;}
		}
		private float mShadowMapMinLightY = 0.9f;
		public float ShadowMapMinLightY
		{
			get {return mShadowMapMinLightY;}
		}

		/// <summary>
		/// Unlike the values above, these public fields have no property and can be written by any
		/// caller.
		/// </summary>
		public float mFogStart = 256;
		public float mFogEnd = 512;

		private float mBloomExposureLevel = 1.6f;
		public float BloomExposureLevel
		{
			get {return mBloomExposureLevel;}
		}

		public float mBloomFadeInTime = 5;
		public float mBloomFadeInDuration = 5;
		
		public float mBloomFadeOutTime = 205;
		public float mBloomFadeOutDuration = 7;

		public float mTerrainBorderMoveTime = 10.0f;
		public float mTerrainBorderMoveDuration = 10.0f;
		public float mTerrainBorderMoveChange = 100.0f;
		public float mSunStartPosition = 335;

		#endregion
	
		public LevelParameters(string fileName)
		{
			this.LoadFromFile(fileName);
		}

		/// <summary>
		/// LoadFromFile and SaveToFile satisfy the IXmlParameter interface that CameraControlPoints
		/// also implements.
		/// </summary>
		public void LoadFromFile(string fileName)
		{
		}

		public void SaveToFile(string fileName)
		{
		}

	}
}
