/*
 * Exposes a FirstPersonCamera through a narrow surface: each property and method forwards directly
 * to the wrapped camera, which is created once in the constructor and never replaced.
 * CameraControl drives it through SetViewParameters, placing the eye and look-at point it
 * interpolates along its path.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia.Game
{
	/// <summary>
	/// Wrapper around a first person camera.
	/// </summary>
	public class GameCamera
	{
		private FirstPersonCamera mCamera;
		public Vector3 LookAtPoint
		{
			get { return mCamera.LookAtPoint; }
		}
		public Vector3 EyeLocation
		{
			get { return mCamera.EyeLocation; }
		}

		public Matrix ViewMatrix
		{
			get { return mCamera.ViewMatrix; }
		}

		public Matrix ProjectionMatrix
		{
			get { return mCamera.ProjectionMatrix; }
		}

		/// <summary>
		/// Constructor of a Game Camera
		/// </summary>
		public GameCamera()
		{
			mCamera = new FirstPersonCamera();
		}

		public void SetViewParameters(Vector3 eyePoint, Vector3 lookAtPoint)
		{
			mCamera.SetViewParameters(eyePoint, lookAtPoint);
		}

		public void SetProjectionParameters(float fov, float aspect, float near, float far)
		{
			mCamera.SetProjectionParameters(fov, aspect, near, far);
		}

		public void FrameMove(float elapsedTime)
		{
			mCamera.FrameMove(elapsedTime);
		}

		/// <summary>
		/// Returns whatever the wrapped camera reports for handling the window message.
		/// </summary>
		public bool HandleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam)
		{
			return mCamera.HandleMessages(hWnd, msg, wParam, lParam);
		}

	}
}
