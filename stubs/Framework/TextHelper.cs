// Stand-in for the DirectX sample framework's text helper (Microsoft.Samples.DirectX.UtilityToolkit),
// written from this project's callers in src/ (DebugOutput).
using System;
using System.Drawing;

using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>Draws lines of text through a Font, one below the other.</summary>
	public class TextHelper
	{
		private Microsoft.DirectX.Direct3D.Font mFont;
		private Sprite mSprite;
		private int mLineHeight;
		private int mX = 0;
		private int mY = 0;
		private Color mColor = Color.White;

		public TextHelper(Microsoft.DirectX.Direct3D.Font font, Sprite sprite, int lineHeight)
		{
			mFont = font;
			mSprite = sprite;
			mLineHeight = lineHeight;
		}

		public void Begin()
		{
			mX = 0;
			mY = 0;
		}

		public void End()
		{
		}

		public void SetInsertionPoint(int x, int y)
		{
			mX = x;
			mY = y;
		}

		public void SetForegroundColor(Color color)
		{
			mColor = color;
		}

		/// <summary>Formats the line (string.Format when arguments are given), draws it at the insertion point and moves down one line.</summary>
		public void DrawTextLine(string format, params object[] args)
		{
			string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
			if (mFont != null)
				mFont.DrawText(mSprite, text, mX, mY, mColor);
			mY += mLineHeight;
		}
	}
}
