using System;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Game;
using DaltaVia.GUI;
using MainMenu = DaltaVia.GUI.MainMenu;

namespace DaltaVia
{
	/// <summary>
	/// Main DaltaVia class
	/// </summary>
	public class DaltaViaMain : IDeviceCreation, IFrameworkCallback, IGameStateHandler
	{
		#region Private variables
		private Framework mFramework = null;
		private DeviceSettings mDeviceSettings = null;

		private GameRenderer mGameRenderer = null;
		private MainMenu mMainMenu = null;

		/// <summary>
		/// Starting at None, which is 0, lets the first transition skip the device reset, because
		/// no device exists yet at that point.
		/// </summary>
		private GameStates mGameState = GameStates.None;
		private IRenderManager mRenderer = null;
		#endregion

		#region Constructor
		public DaltaViaMain(Framework framework)
		{
			mFramework = framework;
			mFramework.DeviceCreated += new DeviceEventHandler(OnCreateDevice);
			mFramework.DeviceReset += new DeviceEventHandler(OnResetDevice);
			mFramework.DeviceLost += new EventHandler(OnLostDevice);
			mFramework.Disposing += new EventHandler(OnDestroyDevice);

			mFramework.SetWndProcCallback(new WndProcCallback(OnMsgProc));
			mFramework.SetCallbackInterface(this);
		}
		#endregion

		#region Properties
		public DeviceSettings deviceSettings
		{
			get
			{
				return mDeviceSettings;
			}
		}
		#endregion

		#region IDeviceCreation
		public void Init()
		{
			// This runs before the device is created, so the first renderer picks up the device
			// through the framework's create events instead of UseCreatedDevice.
			gameState = GameStates.Demo;
		}
		/// <summary>
		/// We don't need to inspect the capabilities of the hardware, so every device is accepted.
		/// This function is required by the device creation interface.
		/// </summary>
		/// <param name="caps"></param>
		/// <param name="adapterFormat"></param>
		/// <param name="backBufferFormat"></param>
		/// <param name="isWindowed"></param>
		/// <returns></returns>
		public bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool isWindowed)
		{
			return true;
		}

		/// <summary>
		/// Chooses hardware vertex processing when the hardware supports transform and lighting and
		/// at least version 1.1 vertex shaders, otherwise software vertex processing. A pure device is
		/// used when available together with hardware vertex processing.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="caps"></param>
		public void ModifyDeviceSettings(DeviceSettings settings, Caps caps)
		{
			// Fall back to software vertex processing when the hardware lacks the required support.
			if (!caps.DeviceCaps.SupportsHardwareTransformAndLight || caps.VertexShaderVersion < new Version(1, 1))
				settings.BehaviorFlags = CreateFlags.SoftwareVertexProcessing;
			else
				settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;

			if (caps.DeviceCaps.SupportsPureDevice && ((settings.BehaviorFlags & CreateFlags.HardwareVertexProcessing) != 0))
				settings.BehaviorFlags |= CreateFlags.PureDevice;

			if (settings.DeviceType == DeviceType.Reference)
				Utility.DisplaySwitchingToRefWarning(mFramework, "DaltaVia");
		}
		#endregion

		#region IFrameworkCallback
		/// <summary>
		/// We need to update the renderer so it can update the game logic at the right time
		/// </summary>
		/// <param name="device">Device being used</param>
		/// <param name="totalTime">Total time in ms since start of program</param>
		/// <param name="elapsedTime">Time in ms since last frame</param>
		public void OnFrameMove(Device device, double totalTime, float elapsedTime)
		{
			if (mRenderer != null)
				mRenderer.Update(device, elapsedTime);
			else
				System.Console.WriteLine("DaltaViaMain, OnFrameMove: Renderer is null");
		}
		/// <summary>
		/// We start the rendering itself
		/// </summary>
		/// <param name="device">Device being used</param>
		/// <param name="totalTime">Total time in ms since start of program</param>
		/// <param name="elapsedTime">Time in ms since last frame</param>
		public void OnFrameRender(Device device, double totalTime, float elapsedTime)
		{
			if (mRenderer != null)
				mRenderer.Render(device, elapsedTime);
			else
				System.Console.WriteLine("DaltaViaMain, OnFrameRender: Renderer is null");
		}
		#endregion
		#region IGameStateHandler
		public GameStates gameState
		{
			get
			{
				return mGameState;
			}
			set
			{
				// Setting the same state again is a no-op, so the renderer is not rebuilt.
				if (value == mGameState)
					return;

				#region Setup new state
				switch(value)
				{
					case GameStates.Demo:
						if (mMainMenu != null)
						{
							// mRenderer is cleared first, so frame callbacks never reach a
							// renderer that has been finalized.
							mRenderer = null;
							mMainMenu.DeviceUserFinalize();
							mMainMenu = null;
						}
						mGameRenderer = new GameRenderer(mFramework, this, @"Data/Levels/Demolevel/");
						// Once a device already exists, a new renderer missed its create event, so
						// it is handed the device and the environment is reset to fire the reset
						// events again.
						if (mGameState != GameStates.None)
						{
							mGameRenderer.UseCreatedDevice(mFramework.Device);
							mFramework.Reset3DEnvironment();
						}
						mRenderer = mGameRenderer;
						mGameState = value;
						break;

					case GameStates.MainMenu:
						if (mGameRenderer != null)
						{
							mRenderer = null;
							mGameRenderer.DeviceUserFinalize();
							mGameRenderer = null;
						}
						mMainMenu = new MainMenu(mFramework, this);
						if (mGameState != GameStates.None)
						{
							mMainMenu.UseCreatedDevice(mFramework.Device);
							mFramework.Reset3DEnvironment();
						}
						mRenderer = mMainMenu;
						mGameState = value;
						break;
					
					case GameStates.Exit:
						mRenderer = null;
						if (mMainMenu != null)
						{
							mMainMenu.DeviceUserFinalize();
							mMainMenu = null;
						}
						if (mGameRenderer != null)
						{
							mGameRenderer.DeviceUserFinalize();
							mGameRenderer = null;
						}

						mGameState = value;
						// Disposing the framework ends the main loop; mGameState is set first so
						// no further transitions act on it.
						mFramework.Dispose();
						break;
					default:
						break;
				}
				#endregion
				// A collection is forced after a state switch so that the finalized renderer's
				// resources are reclaimed now rather than later.
				GC.Collect();
			}
		}
		#endregion
		#region IDeviceCreation member functions
		public void OnCreateDevice(object sender, DeviceEventArgs e)
		{
		}

		public void OnResetDevice(object sender, DeviceEventArgs e)
		{
		}

		public void OnLostDevice(object sender, EventArgs e)
		{
		}

		public void OnDestroyDevice(object sender, EventArgs e)
		{
		}

		public IntPtr OnMsgProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, 
								ref bool noFurtherProcessing)
		{
			bool KeyHandled = false;
			if (msg == NativeMethods.WindowMessage.KeyDown)
			{
				#region First major KeyDown (fullscreen/windowed)
				switch(wParam.ToInt32())
				{
					// F11 is consumed here and never passed on to the active renderer.
					case (int)Keys.F11:
						mFramework.ToggleFullscreen();
						KeyHandled = true;
						break;
					default:
						break;
				}
				#endregion
			}
			if ((mRenderer != null) && !KeyHandled)
				mRenderer.HandleMessages(hWnd, msg, wParam, lParam, ref noFurtherProcessing);
			return IntPtr.Zero;
		}
		#endregion
		#region Main function
		[STAThread]
		static int Main()
		{
			Application.EnableVisualStyles();

			using (Framework framework = new Framework())
			{
				DaltaViaMain DaltaVia = new DaltaViaMain(framework);

				try
				{
					framework.SetCursorSettings( false, true );
					DaltaVia.Init();
					framework.Initialize(false, false, false);
					framework.CreateWindow("DaltaVia! - #Redux#");

					framework.CreateDevice(0, true, 640, 480, DaltaVia);

					framework.MainLoop();
				}
				catch (Exception e)
				{
					framework.DisplayErrorMessage(e);
					// On an exception the exit code is forced to be non-zero, even when the
					// framework reports 0.
					return framework.ExitCode == 0 ? 1 : framework.ExitCode;
				}
				return framework.ExitCode;
			}
		}
		#endregion
	}
}
