using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DaltaVia.Helpers;

namespace DaltaVia.Game
{
	/// <summary>
	/// Moves a camera along a path of control points.
	/// </summary>
	public class CameraControl
	{
		/// <summary>
		/// mPositionInList is the index of p2, the start of the current segment; mWeightingFactor
		/// runs from 0 at p2 towards 1 at p3.
		/// </summary>
		private CameraControlPoints mControlPoints = null;
		private int mPositionInList = 0;
		private float mWeightingFactor = 0.0f; 

		/// <summary>
		/// Constructor of a CameraControl.
		/// </summary>
		/// <param name="fileName">Name of an xml file containing camera control points.</param>
		public CameraControl(string fileName)
		{
			mControlPoints = new CameraControlPoints(fileName);
		}

		/// <summary>
		/// Updates the position and look at point of the camera for the next frame.
		/// </summary>
		/// <param name="camera">The camera to move.</param>
		/// <param name="elapsedTime">The time elapsed since the last frame.</param>
		public void Update(GameCamera camera, float elapsedTime)
		{
			// at least 2 points are necessary to do any interpolation
			if(mControlPoints.List.Count < 2)
			{
				Console.WriteLine("not enough camera control points (at least 2 needed)");
				return;
			}

			// check if the last point was reached
			if(mPositionInList >= mControlPoints.List.Count - 1)
			{
				// With the index clamped and a factor of 0, the spline returns p2 exactly, so the
				// camera rests on the last point.
				mPositionInList = mControlPoints.List.Count - 1;
				// don't go further than mWeightingFactor == 0
				mWeightingFactor = 0.0f;
			}

			/*
			 * get the 4 points that are necessary to calculate an interpolated
			 * position and an interpolated look at point.
			 */ 

			// p1
			ControlPoint p1;
			ControlPoint p2 = (ControlPoint)mControlPoints.List[mPositionInList];

			// check speed: if the speed is -1, jump directly to the next point
			if(p2.speed == -1.0f && mPositionInList <= mControlPoints.List.Count - 2)
			{
				// The bound keeps the index in range. The skipped segment is never interpolated,
				// so the camera cuts straight to the next point.
				mPositionInList++;
				mWeightingFactor = 0.0f;
				p2 = (ControlPoint)mControlPoints.List[mPositionInList];
			}

			// Repeating an end point as its own neighbour keeps the four-point spline defined on
			// the first and last segments.
			if(mPositionInList == 0)
			{
				// in the first pair of points, use the first point as p1
				p1 = (ControlPoint)mControlPoints.List[mPositionInList];
			}
			else
			{
				p1 = (ControlPoint)mControlPoints.List[mPositionInList - 1];
			}
			
			// p3
			ControlPoint p3;
			if(mPositionInList == mControlPoints.List.Count - 1)
			{
				// if there's no p3, set it equal to p2
				p3 = (ControlPoint)mControlPoints.List[mPositionInList];
			}
			else
			{
				p3 = (ControlPoint)mControlPoints.List[mPositionInList + 1];
			}

			// p4
			ControlPoint p4;
			
			// in the last pair of points, use the last point as p4
			if(mPositionInList == mControlPoints.List.Count - 1)
			{
				p4 = (ControlPoint)mControlPoints.List[mPositionInList];
			}
			else if(mPositionInList == mControlPoints.List.Count - 2)
			{
				p4 = (ControlPoint)mControlPoints.List[mPositionInList + 1];
			}
			else
			{
				p4 = (ControlPoint)mControlPoints.List[mPositionInList + 2];
			}

			// interpolate between the 4 points to calculate the position and the look at point

			Vector3 position = Vector3.CatmullRom(p1.position, p2.position, p3.position, p4.position, mWeightingFactor);
			Vector3 lookAt = Vector3.CatmullRom(p1.lookAt, p2.lookAt, p3.lookAt, p4.lookAt, mWeightingFactor);

			camera.SetViewParameters(position, lookAt);

			// increase the weighting factor
			mWeightingFactor += (elapsedTime / 2.0f) * p2.speed;

			// Speed 1 crosses one segment in two seconds, e.g. 0.5 s adds 0.25. Subtracting 1
			// keeps the overshoot, so 1.1 becomes 0.1 on the next segment.
			if(mWeightingFactor > 1.0f)
			{
				mWeightingFactor -= 1.0f;
				mPositionInList++;
			}
		}
	}
}
