using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;

using Microsoft.Samples.DirectX.UtilityToolkit;
using Microsoft.DirectX.Direct3D;

using DaltaVia;
using DaltaVia.Helpers;
using DaltaVia.Managers;

namespace DaltaVia.GUI
{
    /// <summary>
    /// The menu owns its own fonts, sprites and debug overlay, and renders a whole frame itself,
    /// clear included.
    /// </summary>
    public class MainMenu : DeviceUser, IRenderManager
    {
		// Menu entry identifiers
		private enum MenuEntries
		{
			Campaign	= 1,
			Skirmish	= 2,
			Options		= 3,
			Demo		= 4,
			Exit		= 5
		}

		// Fonts to use
		private Microsoft.DirectX.Direct3D.Font mTitleFont				= null;
		private Sprite mTitleSprite			= null;

        private Microsoft.DirectX.Direct3D.Font mSubtitleFont          = null;
        private Sprite mSubtitleSprite      = null;

		private Microsoft.DirectX.Direct3D.Font mMenuFont				= null;
		private Sprite mMenuSprite			= null;

		// Main Menu Parameters
		private MainMenuParameters mParameters = null;

		// Controls
		private Dialog mMainEntries		= null;

		// Callbacks
		IGameStateHandler mGameStateHandler = null;

		// Debugging
		private DebugOutput mDebugOutput	= null;


		/// <summary>
		/// Constructor
		/// </summary>
		public MainMenu(Framework framework, IGameStateHandler gameStateHandler) : base(framework)
		{
			this.mGameStateHandler = gameStateHandler;
		}


		// Performs the same function as the public version,
		// only with the ability to turn off calls to sub-
		// renderers' UseCreatedFunctions
		private void UseCreatedDevice(Device device, bool callSubRenderers)
		{
			// These need mParameters, which is only set in DeviceUserInit. That method must
			// therefore run before any device is created or handed over.
			this.mTitleFont	= FontManager.GetInstance(this.mFramework).CreateFont(device, this.mParameters.titleFont);
			this.mSubtitleFont = FontManager.GetInstance(this.mFramework).CreateFont(device, this.mParameters.subtitleFont);
            this.mMenuFont = FontManager.GetInstance(this.mFramework).CreateFont(device, this.mParameters.menuFont);

			if (callSubRenderers)
			{
				this.mDebugOutput.UseCreatedDevice(device);
			}
		}

		#region Protected, Framework-called methods

		protected override void OnCreateDevice(object sender, DeviceEventArgs e)
		{
			// Does the same thing as the public UseCreatedDevice method,
			// only without calls to sub-renderers' UseCreatedDevice methods
			UseCreatedDevice(e.Device, false);
		}

		protected override void OnLostDevice(object sender, EventArgs e)
		{
			// Sprites are disposed on loss and rebuilt in OnResetDevice, rather than using
			// Sprite.OnLostDevice and OnResetDevice.
			if (this.mTitleSprite != null)
			{
				this.mTitleSprite.Dispose();
				this.mTitleSprite = null;
			}

			if (this.mMenuSprite != null)
			{
				this.mMenuSprite.Dispose();
				this.mMenuSprite = null;
			}

            if (this.mSubtitleSprite != null)
            {
                this.mSubtitleSprite.Dispose();
                this.mSubtitleSprite = null;
            }
		}

		protected override void OnResetDevice(object sender, DeviceEventArgs e)
		{
			SurfaceDescription desc = e.BackBufferDescription;

			// The sprites are created again on every reset because OnLostDevice has disposed them.
			this.mTitleSprite	= new Sprite(e.Device);
			this.mMenuSprite	= new Sprite(e.Device);
            this.mSubtitleSprite = new Sprite(e.Device);


			// Set size/location of some controls
			mMainEntries.SetLocation(0, 0);
			// The dialog covers the whole back buffer, so it keeps matching the window size across
			// resets.
			mMainEntries.SetSize(desc.Width, desc.Height);

			// Campaign
			mMainEntries.GetControl((int)MenuEntries.Campaign).SetLocation(0, 0);
			// This repeats the size given to the Campaign button in DeviceUserInit.
			mMainEntries.GetControl((int)MenuEntries.Campaign).SetSize(100, 25);
		}

		protected override void OnDestroyDevice(object sender, EventArgs e)
		{
		}
		#endregion

		#region Public Methods
		public override void DeviceUserFinalize()
		{
			// The base finalizer runs first, and then the owned overlay, controls and sprites are
			// released. Each one is nulled, so a second call does nothing.
			base.DeviceUserFinalize();

			if (this.mDebugOutput != null)
			{
				this.mDebugOutput.DeviceUserFinalize();
				this.mDebugOutput = null;
			}
			
			if (this.mMainEntries != null)
			{
				this.mMainEntries.RemoveAllControls();
				this.mMainEntries = null;
			}

			if (this.mTitleSprite != null)
			{
				this.mTitleSprite.Dispose();
				this.mTitleSprite = null;
			}

			if (this.mMenuSprite != null)
			{
				this.mMenuSprite.Dispose();
				this.mMenuSprite = null;
			}

            if (this.mSubtitleSprite != null)
            {
                this.mSubtitleSprite.Dispose();
                this.mSubtitleSprite = null;
            }
		}

		public override void DeviceUserInit(Framework framework)
		{
			// Initialize base
			base.DeviceUserInit(framework);


			// Load parameters
			mParameters = new MainMenuParameters("Data/GUI/MainMenu.xml");

			// Initialize Debugging
			this.mDebugOutput = new DebugOutput(this.mFramework);


			// Controls
            mMainEntries = new Dialog(this.mFramework);

			// implements C#'s "Enum.Parse" (fails under Win32 for some reason)
            Type keyType = typeof(System.Windows.Forms.Keys);
            // The Keys names are public static fields, so GetValue ignores this instance. For
            // example, "Space" yields Keys.Space, whose value is 32.
            object o = Activator.CreateInstance(keyType);
            // Shortcut names must match a Keys member exactly, including case. An unknown or
            // missing name makes GetField return null, and the call then throws
            // NullReferenceException.
            Keys campaignKey = (Keys)keyType.GetField(mParameters.campaignShortcut).GetValue(o);
            Keys skirmishKey = (Keys)keyType.GetField(mParameters.skirmishShortcut).GetValue(o);
            Keys optionsKey = (Keys)keyType.GetField(mParameters.optionsShortcut).GetValue(o);
            Keys demoKey = (Keys)keyType.GetField(mParameters.demoShortcut).GetValue(o);
            Keys exitKey = (Keys)keyType.GetField(mParameters.exitShortcut).GetValue(o);

			// The buttons are stacked 30 pixels apart, each 100 by 25, which leaves a 5-pixel gap
			// between them.
			mMainEntries.AddButton((int)MenuEntries.Campaign,
                                    mParameters.campaignString,
                                    0,
                                    0,
                                    100,
                                    25,
                                    campaignKey,
                                    false);
			mMainEntries.AddButton((int)MenuEntries.Skirmish,
                                    mParameters.skirmishString,
                                    0,
                                    30,
                                    100,
                                    25,
                                    skirmishKey,
                                    false);
			mMainEntries.AddButton((int)MenuEntries.Options,
                                    mParameters.optionsString,
                                    0,
                                    60,
                                    100,
                                    25,
                                    optionsKey,
                                    false);
			mMainEntries.AddButton((int)MenuEntries.Demo,
                                    mParameters.demoString,
                                    0,
                                    90,
                                    100,
                                    25,
                                    demoKey,
                                    false);
			mMainEntries.AddButton((int)MenuEntries.Exit,
                                    mParameters.exitString,
                                    0,
                                    120,
                                    100,
                                    25,
                                    exitKey,
                                    false);

			// Turn off unused menu entries
			mMainEntries.GetButton((int)MenuEntries.Campaign).IsEnabled = false;
			mMainEntries.GetButton((int)MenuEntries.Skirmish).IsEnabled = false;
			mMainEntries.GetButton((int)MenuEntries.Options).IsEnabled	= false;
			// Only Demo and Exit get click handlers, so the entries that are switched off would do
			// nothing even if enabled.
			mMainEntries.GetButton((int)MenuEntries.Demo).IsEnabled		= true;
			mMainEntries.GetButton((int)MenuEntries.Exit).IsEnabled		= true;

			// Attach event handlers
			mMainEntries.GetButton((int)MenuEntries.Demo).Click += new System.EventHandler(OnDemoClicked);
			mMainEntries.GetButton((int)MenuEntries.Exit).Click += new System.EventHandler(OnExitClicked);

		}

		/// <summary>
		/// Uses a Direct3D device that has been manually created
		/// by another class, some point before this one.
		/// </summary>
		/// <param name="device"> The Direct3D device in use by the rest of the game </param>
		public override void UseCreatedDevice(Device device)
		{
			UseCreatedDevice(device, true);
		}

		public IntPtr HandleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing)
		{
			// If the dialog consumes the message, the caller is told to stop processing it. Either
			// way the result is zero.
			noFurtherProcessing = mMainEntries.MessageProc(hWnd, msg, wParam, lParam);

			if(noFurtherProcessing)
				return System.IntPtr.Zero;

			// DaltaVia.Game will handle all messages from the device
			return System.IntPtr.Zero;
		}

        
        /// <summary>
		/// Usual update routine. Called each frame over the course of the
		/// game.
		/// </summary>
		/// <param name="elapsedTime"> Amount of time in seconds elapsed since last render</param>
		public void Update(Device device, float elapsedTime)
		{
		}

        /// <summary>
		/// Usual render routine. Called each frame over the course of the game.
		/// </summary>
		/// <param name="device"> Direct3D Device being used for rendering  </param>
		/// <param name="elapsedTime"> Amount of time in seconds elapsed since last render </param>
		public void Render(Device device, float elapsedTime)
		{
			// The depth buffer is cleared to 1.0, the far plane, and stencil to 0.
			device.Clear(
				ClearFlags.Target | ClearFlags.ZBuffer,
				Color.Black,
				1.0f,
				0
				);

			device.BeginScene();

			// Draw some debug info
			this.mDebugOutput.Render(device, elapsedTime, null);

			// Draw the control
			this.mMainEntries.OnRender(elapsedTime);

			device.EndScene();
		}
		#endregion


		// Menu-entry event handlers
		private void OnDemoClicked(object sender, System.EventArgs e)
		{
			// Setting the state only requests the change. The handler acts on it outside this
			// event.
			this.mGameStateHandler.gameState = GameStates.Demo;
		}

		private void OnExitClicked(object sender, System.EventArgs e)
		{
			this.mGameStateHandler.gameState = GameStates.Exit;
		}

		#region Testing and Debugging methods
		// Attempts to decipher what Enum values the various
		// keys represent
		// Ultimately found that it was a hack - I assume that
		// Framework handles translations and corrections
		// outside of user-side code
		private static void Main()
		{
			Type type = typeof(Keys);
			// The static field is read through an instance, the same way DeviceUserInit looks up
			// shortcuts. The two lines printed compare the lookup with a direct cast of 32.
			object obj = Activator.CreateInstance(type);

			Keys key = (Keys)type.GetField("Space").GetValue(obj);
			Console.WriteLine(key);
			Console.WriteLine((System.Windows.Forms.Keys)32);
			Console.Read();
		}
        #endregion
        
    } // end of class
} // end of namespace
