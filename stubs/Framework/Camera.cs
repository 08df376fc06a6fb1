// Stand-in for the DirectX sample framework's first person camera (Microsoft.Samples.DirectX.UtilityToolkit),
// written from this project's callers in src/ (GameCamera).
using System;
using System.Windows.Forms;

using Microsoft.DirectX;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
	/// <summary>A left-handed look-at camera; W/S/A/D or the arrow keys held move it in FrameMove.</summary>
	public class FirstPersonCamera
	{
		private Vector3 mEye = new Vector3(0.0f, 0.0f, 0.0f);
		private Vector3 mLookAt = new Vector3(0.0f, 0.0f, 1.0f);
		private Matrix mView;
		private Matrix mProjection;
		private bool mForward, mBackward, mLeft, mRight;
		private float mMoveSpeed = 5.0f;

		public FirstPersonCamera()
		{
			SetViewParameters(mEye, mLookAt);
			SetProjectionParameters((float)Math.PI / 4.0f, 1.0f, 1.0f, 1000.0f);
		}

		public Matrix ViewMatrix
		{
			get { return mView; }
		}

		public Matrix ProjectionMatrix
		{
			get { return mProjection; }
		}

		public Vector3 EyeLocation
		{
			get { return mEye; }
		}

		public Vector3 LookAtPoint
		{
			get { return mLookAt; }
		}

		public void SetViewParameters(Vector3 eye, Vector3 lookAt)
		{
			mEye = eye;
			mLookAt = lookAt;
			mView = Matrix.LookAtLH(mEye, mLookAt, new Vector3(0.0f, 1.0f, 0.0f));
		}

		public void SetProjectionParameters(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
		{
			mProjection = Matrix.PerspectiveFovLH(fieldOfView, aspectRatio, nearPlane, farPlane);
		}

		/// <summary>Records the movement keys held (KeyDown/KeyUp, wParam = key code). Never consumes a message.</summary>
		public bool HandleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
		{
			if (msg != NativeMethods.WindowMessage.KeyDown && msg != NativeMethods.WindowMessage.KeyUp)
				return false;
			bool down = msg == NativeMethods.WindowMessage.KeyDown;
			switch ((Keys)wParam.ToInt32())
			{
				case Keys.W:
				case Keys.Up:
					mForward = down;
					break;
				case Keys.S:
				case Keys.Down:
					mBackward = down;
					break;
				case Keys.A:
				case Keys.Left:
					mLeft = down;
					break;
				case Keys.D:
				case Keys.Right:
					mRight = down;
					break;
			}
			return false;
		}

		/// <summary>Moves eye and look-at along the view direction (W/S) and sideways (A/D), mMoveSpeed units per second.</summary>
		public void FrameMove(float elapsedTime)
		{
			float forward = (mForward ? 1.0f : 0.0f) - (mBackward ? 1.0f : 0.0f);
			float right = (mRight ? 1.0f : 0.0f) - (mLeft ? 1.0f : 0.0f);
			if (forward == 0.0f && right == 0.0f)
				return;

			Vector3 direction = Vector3.Normalize(mLookAt - mEye);
			Vector3 side = Vector3.Cross(new Vector3(0.0f, 1.0f, 0.0f), direction);
			if (Vector3.Dot(side, side) > 0.0f)
				side = Vector3.Normalize(side);
			Vector3 move = (direction * forward + side * right) * (mMoveSpeed * elapsedTime);
			SetViewParameters(mEye + move, mLookAt + move);
		}
	}
}
