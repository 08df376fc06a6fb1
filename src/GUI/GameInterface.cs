using System;

using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX.Direct3D;

using DaltaVia.Helpers;

namespace DaltaVia.GUI
{
	/// <summary>
	/// Container for all game-related GUI elements
	/// </summary>
	public class GameInterface : DeviceUser, IRenderer
    {
        /// <summary>
        /// The signature matches IRenderer.Render, so any sub-renderer's Render can be added to the
        /// multicast chain.
        /// </summary>
        private delegate int RenderDelegate(Device device, float elapsedTime, DaltaVia.Helpers.DirectionalLight dirLight);
		private RenderDelegate mRenderDelegate					= null;

		private DebugOutput mDebugOutput						= null;
		private RenderDelegate mDebugOutputDelegate				= null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="framework">The Framework for this application</param>
		public GameInterface(Framework framework) : base(framework)
		{
			this.mRenderDelegate = null;

			// Initialize the debug info output
			this.mDebugOutput = new DebugOutput(this.mFramework);
			// The debug overlay is the only sub-renderer in the chain, so mRenderDelegate is never
			// null once construction is done.
			this.mDebugOutputDelegate = new RenderDelegate(this.mDebugOutput.Render);
			this.mRenderDelegate += this.mDebugOutputDelegate;
		}

        #region Protected, Framework-called methods
		protected override void OnCreateDevice(object sender, DeviceEventArgs e)
		{
			// Framework-raised creation does not forward to the debug overlay. DebugOutput
			// receives its own device events as a DeviceUser.
			UseCreatedDevice(e.Device, false);
		}

		protected override void OnLostDevice(object sender, EventArgs e)
		{
		}

		protected override void OnResetDevice(object sender, DeviceEventArgs e)
		{
		}

		protected override void OnDestroyDevice(object sender, EventArgs e)
		{
		}
        #endregion Protected, Framework-called methods

        #region Public Methods
		/// <summary>
		/// Uses a Direct3D device that has been manually created
		/// by another class, some point before this one.
		/// </summary>
		/// <param name="device"> The Direct3D device in use by the rest of the game </param>
		public override void UseCreatedDevice(Device device)
		{
			// A manual hand-over of the device must reach the sub-renderers too, because they get
			// no creation event for it.
			UseCreatedDevice(device, true);
		}

		/// <summary>
		/// Uses a Direct3D device that has been manually created
		/// by another class, some point before this one.
		/// </summary>
		/// <param name="device"> The Direct3D device in use by the rest of the game </param>
		/// <param name="callSubRenderers"> Determines whether subrenderers' UseCreatedDevice methods are called. </param>
		private void UseCreatedDevice(Device device, bool callSubRenderers)
		{
			if (callSubRenderers)
			{
				this.mDebugOutput.UseCreatedDevice(device);
			}
		}

        
        /// <summary>
		/// Usual update routine. Called each frame over the course of the
		/// game.
		/// </summary>
		/// <param name="elapsedTime"> Amount of time in seconds elapsed since last update </param>
		/// <param name="frustum"> ViewFrustum of the current camera </param>
		public void Update(float elapsedTime, ViewFrustum frustum)
		{
		}

        /// <summary>
		/// Usual render routine. Called each frame over the course of the game.
		/// </summary>
		/// <param name="device"> Direct3D Device being used for rendering  </param>
		/// <param name="elapsedTime"> Amount of time in seconds elapsed since last render</param>
		/// <param name="dirLight"> DirectionalLight for current frame </param>
		/// <returns> Number of triangles rendered per frame. Often used for debug purposes,
		/// or if triangles within this object are not affected by the ViewFrustum of the
		/// camera </returns>
		public int Render(Microsoft.DirectX.Direct3D.Device device, float elapsedTime, DirectionalLight dirLight)
		{
			// Invoke all the render delegates
			this.mRenderDelegate(device, elapsedTime, dirLight);
			// The chain's return values are thrown away. When a multicast delegate has several
			// targets, only the last result would be available anyway.
			return 0;
		}
		#endregion Public Methods
        
        #region Public Properties
        public DebugOutput Debug
        {
            get { return this.mDebugOutput; }
        }
        #endregion Public Properties
    }
}
