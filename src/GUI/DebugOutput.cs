using System;

using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX;
using System.Drawing;
using System.Windows.Forms;

using DaltaVia;
using DaltaVia.Helpers;
using DaltaVia.Managers;


namespace DaltaVia.GUI
{
	/// <summary>
	/// Debugging information output for the game
	/// </summary>
	public partial class DebugOutput : DeviceUser, IRenderer
	{
		private Microsoft.DirectX.Direct3D.Font mGUIFont        = null;
		private Microsoft.DirectX.Direct3D.Sprite mGUISprite	= null;
		private FontParameters mFontParameters					= null;

		private int mNumTriangles								= 0;
		private Vector3 mCameraEyeLocation						= new Vector3();
		private Vector3 mCameraLookAt							= new Vector3();
		private float mBloomExposureLevel						= 0.0f;

		public DebugOutput(Framework framework) : base(framework)
		{
		}

		#region Public properties
		/// <summary>
		/// Current triangle count of the scene
		/// </summary>
		public int NumTriangles
		{
			set { this.mNumTriangles = value; }
		}

		/// <summary>
		/// Current position of the camera's eye
		/// </summary>
		public Vector3 CameraEyeLocation
		{
			set { this.mCameraEyeLocation = value; }
		}

		/// <summary>
		/// Current position to which the camera is looking
		/// </summary>
		public Vector3 CameraLookAt
		{
			set { this.mCameraLookAt = value; }
		}

		/// <summary>
		/// Current exposure level of the HDR bloom effect
		/// </summary>
		public float BloomExposureLevel
		{
			set { this.mBloomExposureLevel = value; }
		}
		#endregion

		#region Protected, Framework-called methods

		protected override void OnCreateDevice(object sender, DeviceEventArgs e)
		{
			UseCreatedDevice(e.Device);
		}

		protected override void OnLostDevice(object sender, EventArgs e)
		{
			// The sprite is null until UseCreatedDevice has run, so each device event checks for
			// it first.
			if (this.mGUISprite != null)
				this.mGUISprite.OnLostDevice();
		}

		protected override void OnResetDevice(object sender, DeviceEventArgs e)
		{
			if (this.mGUISprite != null)
				this.mGUISprite.OnResetDevice();
		}

		protected override void OnDestroyDevice(object sender, EventArgs e)
		{
			if (this.mGUISprite != null)
			{
				this.mGUISprite.Dispose();
				// Clearing the field keeps the lost and reset handlers from touching a disposed
				// sprite.
				this.mGUISprite = null;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Uses a Direct3D device that has been manually created by another class
		/// </summary>
		/// <param name="device">The Direct3D device in use by the rest of the game</param>
		public override void UseCreatedDevice(Device device)
		{
			// The font and sprite are built from mFontParameters as it stands now. If that is
			// null, the result depends on FontManager.
			this.mGUISprite = new Sprite(device);
			this.mGUIFont = FontManager.GetInstance(this.mFramework).CreateFont(device, this.mFontParameters);
		}

		/// <summary>
		/// Usual update routine. Called each frame over the course of the game.
		/// </summary>
		/// <param name="elapsedTime">Amount of time in seconds elapsed since last update</param>
		/// <param name="frustum">ViewFrustum of the current camera</param>
		public void Update(float elapsedTime, ViewFrustum frustum)
		{
		}

		/// <summary>
		/// Usual render routine. Called each frame over the course of the game.
		/// </summary>
		/// <param name="device">Direct3D Device being used for rendering</param>
		/// <param name="elapsedTime">Amount of time in seconds elapsed since last render</param>
		/// <param name="dirLight">DirectionalLight for current frame</param>
		/// <returns>Number of triangles rendered per frame. Often used for debug purposes, or if triangles within this object are not affected by the ViewFrustum of the camera</returns>
		public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
		{
			// Each call to DrawTextLine moves the insertion point down 15 pixels, so every value
			// below gets its own line.
			TextHelper txtHelper = new TextHelper(this.mGUIFont, this.mGUISprite, 15);
			txtHelper.Begin();

			// Text starts 5 pixels in from the top-left corner of the back buffer.
			txtHelper.SetInsertionPoint(5, 5);
			txtHelper.SetForegroundColor(Color.Yellow);
			// The frame rate is the inverse of the frame time, so 0.016 s gives about 62.5 fps. An
			// elapsedTime of 0 gives infinity rather than an exception, because this is float
			// division.
			txtHelper.DrawTextLine("{0} fps", (1.0f/elapsedTime));

			txtHelper.DrawTextLine("NumTriangles: {0}", this.mNumTriangles);

			txtHelper.DrawTextLine("CameraEyeLocation: x {0} y {1} z {2}",
									this.mCameraEyeLocation.X,
									this.mCameraEyeLocation.Y,
									this.mCameraEyeLocation.Z);

			txtHelper.DrawTextLine("CameraLookAt: x {0} y {1} z {2}",
									this.mCameraLookAt.X,
									this.mCameraLookAt.Y,
									this.mCameraLookAt.Z);

			txtHelper.DrawTextLine("BloomExposureLevel: {0}", this.mBloomExposureLevel);
			
			// MainMenu passes null here because it has no light. The light line is then left out
			// and the rest of the overlay still draws.
			if (dirLight != null)
			{
				txtHelper.DrawTextLine("LightDir: x {0} y {1} z {2}",
										dirLight.LightDirection.X,
										dirLight.LightDirection.Y,
										dirLight.LightDirection.Z);
			}

			// End must pair with the Begin above, or the sprite batch stays open for the next
			// frame.
			txtHelper.End();

			// The count is cleared after each draw, so a frame in which nothing sets NumTriangles
			// shows 0 rather than a stale value.
			this.mNumTriangles = 0;

			// The overlay's own triangles are not counted.
			return 0;
		}
		#endregion
	}
}
