// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// Font and Sprite. The one thing here that does draw: Font.DrawText writes its text into the
// device's back buffer bitmap with System.Drawing (while the back buffer is the render target).
using System;
using System.Drawing;
using System.Drawing.Text;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>Batches 2D drawing; here it only holds its place in the calls.</summary>
	public class Sprite : IDisposable
	{
		public Sprite(Device device)
		{
			if (device == null)
				throw new ArgumentNullException("device");
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
		}
	}

	public class Font : IDisposable
	{
		private readonly Device mDevice;
		private System.Drawing.Font mGdiFont;
		private readonly FontQuality mQuality;

		public Font(Device device, int height, int width, FontWeight weight, int mipLevels, bool italic, CharacterSet charSet,
			Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
		{
			if (device == null)
				throw new ArgumentNullException("device");
			mDevice = device;
			mQuality = quality;
			FontStyle style = FontStyle.Regular;
			if (weight >= FontWeight.SemiBold)
				style |= FontStyle.Bold;
			if (italic)
				style |= FontStyle.Italic;
			// Height is the character height in pixels (its sign only picks cell or character height).
			float pixels = height == 0 ? 16.0f : Math.Abs(height);
			mGdiFont = MakeFont(faceName, pixels, style);
		}

		/// <summary>An unknown face falls back to GDI+'s default (sans-serif) family.</summary>
		private static System.Drawing.Font MakeFont(string faceName, float pixels, FontStyle style)
		{
			try
			{
				return new System.Drawing.Font(string.IsNullOrEmpty(faceName) ? FontFamily.GenericSansSerif.Name : faceName,
					pixels, style, GraphicsUnit.Pixel);
			}
			catch (ArgumentException)
			{
				return new System.Drawing.Font(FontFamily.GenericSansSerif, pixels, style, GraphicsUnit.Pixel);
			}
		}

		/// <summary>Draws the text with its top-left corner at (x, y); returns the text's height in pixels.</summary>
		public int DrawText(Sprite sprite, string text, int x, int y, Color color)
		{
			return DrawText(sprite, text, new Rectangle(x, y, 0, 0), DrawTextFormat.NoClip, color);
		}

		/// <summary>Draws the text laid out in the rectangle by the format; returns the text's height in pixels.</summary>
		public int DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
		{
			if (mGdiFont == null)
				throw new ObjectDisposedException("Font");
			if (text == null)
				text = string.Empty;
			Bitmap target = mDevice.BackBufferBitmap;
			bool draw = (format & DrawTextFormat.CalculateRect) == 0 && mDevice.IsBackBufferTarget;
			if (target == null)
				return Measure(null, text, rect, format).Height;
			using (Graphics g = Graphics.FromImage(target))
			{
				Rectangle bounds = Measure(g, text, rect, format);
				if (draw && text.Length > 0)
				{
					g.TextRenderingHint = mQuality == FontQuality.NonAntiAliased || mQuality == FontQuality.Draft
						? TextRenderingHint.SingleBitPerPixelGridFit : TextRenderingHint.AntiAliasGridFit;
					using (StringFormat sf = MakeFormat(format))
					using (SolidBrush brush = new SolidBrush(color))
					{
						if (rect.Width <= 0 || rect.Height <= 0)
							g.DrawString(text, mGdiFont, brush, new PointF(rect.X, rect.Y), sf);
						else
							g.DrawString(text, mGdiFont, brush, rect, sf);
					}
				}
				return bounds.Height;
			}
		}

		private Rectangle Measure(Graphics g, string text, Rectangle rect, DrawTextFormat format)
		{
			if (g == null)
			{
				using (Bitmap scratch = new Bitmap(1, 1))
				using (Graphics sg = Graphics.FromImage(scratch))
					return Measure(sg, text, rect, format);
			}
			using (StringFormat sf = MakeFormat(format))
			{
				SizeF size = rect.Width > 0 && (format & DrawTextFormat.WordBreak) != 0
					? g.MeasureString(text, mGdiFont, rect.Width, sf)
					: g.MeasureString(text, mGdiFont, new PointF(0, 0), sf);
				return new Rectangle(rect.X, rect.Y, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
			}
		}

		private static StringFormat MakeFormat(DrawTextFormat format)
		{
			StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
			sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			if ((format & DrawTextFormat.Center) != 0)
				sf.Alignment = StringAlignment.Center;
			else if ((format & DrawTextFormat.Right) != 0)
				sf.Alignment = StringAlignment.Far;
			if ((format & DrawTextFormat.VerticalCenter) != 0)
				sf.LineAlignment = StringAlignment.Center;
			else if ((format & DrawTextFormat.Bottom) != 0)
				sf.LineAlignment = StringAlignment.Far;
			if ((format & DrawTextFormat.WordBreak) == 0)
				sf.FormatFlags |= StringFormatFlags.NoWrap;
			if ((format & DrawTextFormat.NoClip) != 0)
				sf.FormatFlags |= StringFormatFlags.NoClip;
			sf.HotkeyPrefix = (format & DrawTextFormat.NoPrefix) != 0 ? HotkeyPrefix.None : HotkeyPrefix.Hide;
			return sf;
		}

		public void Dispose()
		{
			if (mGdiFont != null)
			{
				mGdiFont.Dispose();
				mGdiFont = null;
			}
		}
	}
}
