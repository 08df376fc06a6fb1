// Stand-in for the DirectX sample framework (Microsoft.Samples.DirectX.UtilityToolkit), written from
// this project's callers in src/. The window is a Windows Forms form, frames run from a timer, and
// the Device's back buffer bitmap is shown in the window after each frame.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>
	/// Runs frames from a Windows Forms timer, which calls OnFrameMove, then OnFrameRender,
	/// presents the device and draws its back buffer bitmap into the window, and sends window
	/// messages to the WndProc callback. An exception from a frame or a message stops the loop, and
	/// MainLoop rethrows it. After Dispose or such an exception, the window is closed once no tick
	/// or message is running (mBusy is zero).
	/// </summary>
	public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

	public delegate IntPtr WndProcCallback(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);

	public class DeviceEventArgs : EventArgs
	{
		public readonly Device Device;
		public readonly SurfaceDescription BackBufferDescription;

		public DeviceEventArgs(Device device, SurfaceDescription backBufferDescription)
		{
			Device = device;
			BackBufferDescription = backBufferDescription;
		}
	}

	public interface IDeviceCreation
	{
		bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool isWindowed);
		void ModifyDeviceSettings(DeviceSettings settings, Caps caps);
	}

	public interface IFrameworkCallback
	{
		void OnFrameMove(Device device, double totalTime, float elapsedTime);
		void OnFrameRender(Device device, double totalTime, float elapsedTime);
	}

	/// <summary>The settings the device is created with; IDeviceCreation.ModifyDeviceSettings may change them.</summary>
	public class DeviceSettings
	{
		public int AdapterOrdinal;
		public DeviceType DeviceType;
		public CreateFlags BehaviorFlags;
		public Format AdapterFormat;
		public PresentParameters presentParams;
	}

	/// <summary>Win32 window message numbers.</summary>
	public static class NativeMethods
	{
		public enum WindowMessage : uint
		{
			KeyDown = 0x0100,
			KeyUp = 0x0101,
			LeftButtonDown = 0x0201,
			LeftButtonUp = 0x0202,
		}
	}

	public static class Utility
	{
		public static void DisplaySwitchingToRefWarning(Framework framework, string sampleName)
		{
			// This stub prints a line to the error stream; the real framework shows a message box
			// warning.
			Console.Error.WriteLine(sampleName + ": switching to the reference rasterizer, rendering will be slow.");
		}
	}

	public class Framework : IDisposable
	{
		public event DeviceEventHandler DeviceCreated;
		public event DeviceEventHandler DeviceReset;
		public event EventHandler DeviceLost;
		public event EventHandler Disposing;

		private FrameworkForm mForm = null;
		private Device mDevice = null;
		private SurfaceDescription mBackBufferDescription;
		private PresentParameters mPresentParams = null;
		private WndProcCallback mWndProc = null;
		private IFrameworkCallback mCallback = null;
		private Timer mTimer = null;
		private Stopwatch mClock = new Stopwatch();
		private double mLastTime = 0.0;
		private bool mFullscreen = false;
		private Size mWindowedClientSize;
		private FormBorderStyle mWindowedBorderStyle;
		private int mBusy = 0;
		private bool mDisposed = false;
		private bool mStopping = false;
		private bool mClosePosted = false;
		private Exception mFrameException = null;
		private int mExitCode = 0;

		public Device Device
		{
			get { return mDevice; }
		}

		public SurfaceDescription BackBufferSurfaceDescription
		{
			get { return mBackBufferDescription; }
		}

		public int ExitCode
		{
			get { return mExitCode; }
		}

		/// <summary>
		/// This stub does nothing here; the real framework uses these flags to show and clip the
		/// cursor in full-screen mode.
		/// </summary>
		public void SetCursorSettings(bool showCursorWhenFullScreen, bool clipCursorWhenFullScreen)
		{
		}

		/// <summary>
		/// This stub ignores all three arguments; the real framework parses the command line and
		/// handles its default hotkeys when asked.
		/// </summary>
		public void Initialize(bool parseCommandLine, bool handleDefaultHotkeys, bool showMessageBoxOnError)
		{
		}

		public void SetWndProcCallback(WndProcCallback callback)
		{
			mWndProc = callback;
		}

		public void SetCallbackInterface(IFrameworkCallback callback)
		{
			mCallback = callback;
		}

		public void CreateWindow(string windowTitle)
		{
			if (mForm == null)
				mForm = new FrameworkForm(this);
			mForm.Text = windowTitle;
		}

		public void CreateDevice(int adapterOrdinal, bool windowed, int suggestedWidth, int suggestedHeight, IDeviceCreation callback)
		{
			if (mForm == null)
				CreateWindow("Direct3D");
			mForm.ClientSize = new Size(suggestedWidth, suggestedHeight);
			mWindowedClientSize = mForm.ClientSize;

			// This stub queries only the hardware device of the given adapter and offers fixed
			// X8R8G8B8 formats; the real framework enumerates adapters, devices and formats to
			// find acceptable settings.
			Caps caps = Manager.GetDeviceCaps(adapterOrdinal, DeviceType.Hardware);
			if (callback != null && !callback.IsDeviceAcceptable(caps, Format.X8R8G8B8, Format.X8R8G8B8, windowed))
				throw new NotSupportedException("No acceptable Direct3D device was found.");

			DeviceSettings settings = new DeviceSettings();
			settings.AdapterOrdinal = adapterOrdinal;
			settings.DeviceType = DeviceType.Hardware;
			settings.BehaviorFlags = CreateFlags.HardwareVertexProcessing;
			settings.AdapterFormat = Format.X8R8G8B8;
			settings.presentParams = MakePresentParameters(mForm.ClientSize, true);
			if (callback != null)
				callback.ModifyDeviceSettings(settings, caps);

			mPresentParams = settings.presentParams;
			mDevice = new Device(settings.AdapterOrdinal, settings.DeviceType, mForm, settings.BehaviorFlags, mPresentParams);
			mBackBufferDescription = mDevice.GetBackBuffer(0, 0, BackBufferType.Mono).Description;

			if (DeviceCreated != null)
				DeviceCreated(this, new DeviceEventArgs(mDevice, mBackBufferDescription));
			if (DeviceReset != null)
				DeviceReset(this, new DeviceEventArgs(mDevice, mBackBufferDescription));
		}

		/// <summary>Shows the window and runs frames until Dispose or the window closes; rethrows an exception of a frame.</summary>
		public void MainLoop()
		{
			if (!mStopping && (mForm == null || mDevice == null))
				throw new InvalidOperationException("MainLoop needs CreateWindow and CreateDevice first.");
			if (!mStopping)
			{
				mTimer = new Timer();
				mTimer.Interval = 15;
				mTimer.Tick += new EventHandler(OnTick);
				mClock.Start();
				mLastTime = 0.0;
				mForm.Show();
				mTimer.Start();
				Application.Run(mForm);
				if (mTimer != null)
					mTimer.Stop();
			}

			if (mFrameException != null)
			{
				Exception e = mFrameException;
				mFrameException = null;
				ExceptionDispatchInfo.Capture(e).Throw();
			}
		}

		public void ToggleFullscreen()
		{
			if (mForm == null || mDevice == null)
				return;

			if (!mFullscreen)
			{
				mWindowedClientSize = mForm.ClientSize;
				mWindowedBorderStyle = mForm.FormBorderStyle;
				mForm.FormBorderStyle = FormBorderStyle.None;
				mForm.WindowState = FormWindowState.Maximized;
				mForm.Bounds = Screen.FromControl(mForm).Bounds;
			}
			else
			{
				mForm.WindowState = FormWindowState.Normal;
				mForm.FormBorderStyle = mWindowedBorderStyle;
				mForm.ClientSize = mWindowedClientSize;
			}
			mFullscreen = !mFullscreen;

			PresentParameters pp = MakePresentParameters(mForm.ClientSize, !mFullscreen);
			if (DeviceLost != null)
				DeviceLost(this, EventArgs.Empty);
			mPresentParams = pp;
			mDevice.Reset(pp);
			mBackBufferDescription = mDevice.GetBackBuffer(0, 0, BackBufferType.Mono).Description;
			if (DeviceReset != null)
				DeviceReset(this, new DeviceEventArgs(mDevice, mBackBufferDescription));
		}

		public void Reset3DEnvironment()
		{
			if (mDevice == null)
				return;
			if (DeviceLost != null)
				DeviceLost(this, EventArgs.Empty);
			mDevice.Reset(mPresentParams);
			mBackBufferDescription = mDevice.GetBackBuffer(0, 0, BackBufferType.Mono).Description;
			if (DeviceReset != null)
				DeviceReset(this, new DeviceEventArgs(mDevice, mBackBufferDescription));
		}

		public void DisplayErrorMessage(Exception e)
		{
			// This stub only writes to the error stream; the real framework shows a message box
			// when Initialize asked for one.
			Console.Error.WriteLine(e.ToString());
		}

		/// <summary>Raises Disposing and closes the window (after the running frame or message, if any); a second call does nothing.</summary>
		public void Dispose()
		{
			if (mDisposed)
				return;
			mDisposed = true;
			mStopping = true;
			if (mTimer != null)
				mTimer.Stop();
			if (Disposing != null)
				Disposing(this, EventArgs.Empty);
			if (mBusy == 0)
				CloseWindow();
		}

		private static PresentParameters MakePresentParameters(Size size, bool windowed)
		{
			PresentParameters pp = new PresentParameters();
			pp.Windowed = windowed;
			pp.SwapEffect = SwapEffect.Discard;
			pp.BackBufferWidth = size.Width;
			pp.BackBufferHeight = size.Height;
			pp.BackBufferFormat = Format.X8R8G8B8;
			pp.EnableAutoDepthStencil = true;
			pp.AutoDepthStencilFormat = DepthFormat.D16;
			pp.PresentationInterval = PresentInterval.Immediate;
			return pp;
		}

		private void CloseWindow()
		{
			if (mTimer != null)
			{
				mTimer.Stop();
				mTimer.Dispose();
				mTimer = null;
			}
			if (mDisposed && mDevice != null)
			{
				mDevice.Dispose();
				mDevice = null;
			}
			if (mForm != null)
			{
				FrameworkForm form = mForm;
				mForm = null;
				form.Close();
				form.Dispose();
			}
		}

		private void OnTick(object sender, EventArgs e)
		{
			if (mBusy > 0 || mStopping || mDevice == null)
				return;
			mBusy++;
			try
			{
				double total = mClock.Elapsed.TotalSeconds;
				float elapsed = (float)(total - mLastTime);
				if (elapsed <= 0.0f)
					elapsed = 1e-4f;
				mLastTime = total;

				if (mCallback != null)
					mCallback.OnFrameMove(mDevice, total, elapsed);
				if (!mStopping && mCallback != null)
					mCallback.OnFrameRender(mDevice, total, elapsed);
				if (!mStopping)
				{
					mDevice.Present();
					mForm.ShowBackBuffer(null);
				}
			}
			catch (Exception ex)
			{
				StoreException(ex);
			}
			finally
			{
				mBusy--;
			}
			if (mStopping && mBusy == 0)
				CloseWindow();
		}

		private void StoreException(Exception e)
		{
			if (mFrameException == null)
				mFrameException = e;
			mExitCode = 1;
			mStopping = true;
			if (mTimer != null)
				mTimer.Stop();
		}

		/// <summary>Called by the form for each window message; true when the callback asked for no further processing.</summary>
		internal bool ForwardMessage(ref Message m)
		{
			if (mWndProc == null || mStopping)
				return false;
			bool noFurtherProcessing = false;
			mBusy++;
			try
			{
				mWndProc(m.HWnd, (NativeMethods.WindowMessage)(uint)m.Msg, m.WParam, m.LParam, ref noFurtherProcessing);
			}
			catch (Exception ex)
			{
				StoreException(ex);
			}
			finally
			{
				mBusy--;
			}
			return noFurtherProcessing;
		}

		/// <summary>Called by the form after a message was handled: if the loop must end, closes the window once the message is done.</summary>
		internal void AfterMessage()
		{
			if (mStopping && mBusy == 0 && mForm != null && mForm.IsHandleCreated && !mClosePosted)
			{
				mClosePosted = true;
				mForm.BeginInvoke(new MethodInvoker(CloseWindow));
			}
		}

		internal Bitmap BackBufferBitmap
		{
			get { return mDevice == null ? null : mDevice.BackBufferBitmap; }
		}
	}

	/// <summary>The framework's window: hands every message to the framework and shows the back buffer.</summary>
	internal class FrameworkForm : Form
	{
		private Framework mFramework;

		public FrameworkForm(Framework framework)
		{
			mFramework = framework;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(0, 0);
			KeyPreview = false;
			SetStyle(ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
		}

		public void ShowBackBuffer(Graphics g)
		{
			Bitmap bitmap = mFramework.BackBufferBitmap;
			if (bitmap == null || !IsHandleCreated || IsDisposed)
				return;
			if (g != null)
			{
				g.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
				return;
			}
			using (Graphics graphics = CreateGraphics())
				graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			ShowBackBuffer(e.Graphics);
		}

		// Every key is an input key, so Escape and the arrow keys reach WndProc as WM_KEYDOWN.
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			return false;
		}

		protected override void WndProc(ref Message m)
		{
			if (!mFramework.ForwardMessage(ref m))
				base.WndProc(ref m);
			mFramework.AfterMessage();
		}
	}
}
