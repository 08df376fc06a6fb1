// Stand-in for the DirectX sample framework's GUI dialog and controls (Microsoft.Samples.DirectX.UtilityToolkit),
// written from this project's callers in src/ (MainMenu). Buttons are drawn with System.Drawing into
// the Device's back buffer bitmap.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>A control of a dialog: id, position (relative to the dialog), size, enabled.</summary>
	public class Control
	{
		private int mId;
		private bool mEnabled = true;
		internal Rectangle mBounds;

		internal Control(int id)
		{
			mId = id;
		}

		internal int ID
		{
			get { return mId; }
		}

		public bool IsEnabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		public void SetLocation(int x, int y)
		{
			mBounds.Location = new Point(x, y);
		}

		public void SetSize(int width, int height)
		{
			mBounds.Size = new Size(width, height);
		}
	}

	/// <summary>A push button with a text and a hotkey; Click is raised with the button as sender.</summary>
	public class Button : Control
	{
		private string mText;
		private Keys mHotkey;

		public event EventHandler Click;

		internal Button(int id, string text, Keys hotkey) : base(id)
		{
			mText = text;
			mHotkey = hotkey;
		}

		internal string Text
		{
			get { return mText; }
		}

		internal Keys Hotkey
		{
			get { return mHotkey; }
		}

		internal void RaiseClick()
		{
			if (Click != null)
				Click(this, EventArgs.Empty);
		}
	}

	/// <summary>A set of controls drawn into the framework's back buffer and driven by window messages.</summary>
	public class Dialog
	{
		private Framework mFramework;
		private List<Control> mControls = new List<Control>();
		private Rectangle mBounds;

		public Dialog(Framework framework)
		{
			mFramework = framework;
		}

		public void SetLocation(int x, int y)
		{
			mBounds.Location = new Point(x, y);
		}

		public void SetSize(int width, int height)
		{
			mBounds.Size = new Size(width, height);
		}

		public void AddButton(int id, string text, int x, int y, int width, int height, Keys hotkey, bool isDefault)
		{
			Button button = new Button(id, text, hotkey);
			button.SetLocation(x, y);
			button.SetSize(width, height);
			mControls.Add(button);
		}

		public Control GetControl(int id)
		{
			foreach (Control control in mControls)
				if (control.ID == id)
					return control;
			return null;
		}

		public Button GetButton(int id)
		{
			return GetControl(id) as Button;
		}

		public void RemoveAllControls()
		{
			mControls.Clear();
		}

		/// <summary>
		/// Raises Click of an enabled button on its hotkey's KeyDown or on a left button press inside it, and returns
		/// true right away (the handler may remove the controls). Returns false for every other message.
		/// </summary>
		public bool MessageProc(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
		{
			Control[] controls = mControls.ToArray();
			if (msg == NativeMethods.WindowMessage.KeyDown)
			{
				Keys key = (Keys)wParam.ToInt32();
				foreach (Control control in controls)
				{
					Button button = control as Button;
					if (button != null && button.IsEnabled && button.Hotkey == key && key != Keys.None)
					{
						button.RaiseClick();
						return true;
					}
				}
			}
			else if (msg == NativeMethods.WindowMessage.LeftButtonDown || msg == NativeMethods.WindowMessage.LeftButtonUp)
			{
				int l = lParam.ToInt32();
				Point p = new Point((short)(l & 0xFFFF) - mBounds.X, (short)((l >> 16) & 0xFFFF) - mBounds.Y);
				foreach (Control control in controls)
				{
					Button button = control as Button;
					if (button != null && button.IsEnabled && button.mBounds.Contains(p))
					{
						if (msg == NativeMethods.WindowMessage.LeftButtonDown)
							button.RaiseClick();
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>Draws each button (box and text; disabled ones dimmed) into the back buffer bitmap.</summary>
		public void OnRender(float elapsedTime)
		{
			if (mFramework == null || mFramework.Device == null)
				return;
			Bitmap bitmap = mFramework.Device.BackBufferBitmap;
			if (bitmap == null)
				return;
			using (Graphics g = Graphics.FromImage(bitmap))
			using (System.Drawing.Font font = new System.Drawing.Font(FontFamily.GenericSansSerif, 9.0f))
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				foreach (Control control in mControls)
				{
					Button button = control as Button;
					if (button == null)
						continue;
					Rectangle r = button.mBounds;
					r.Offset(mBounds.Location);
					Color fill = button.IsEnabled ? Color.FromArgb(200, 70, 90, 140) : Color.FromArgb(120, 60, 60, 60);
					Color text = button.IsEnabled ? Color.White : Color.Gray;
					using (SolidBrush brush = new SolidBrush(fill))
						g.FillRectangle(brush, r);
					using (Pen pen = new Pen(text))
						g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
					using (SolidBrush brush = new SolidBrush(text))
						g.DrawString(button.Text ?? "", font, brush, r, format);
				}
			}
		}
	}
}
