using System;
using DaltaVia;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DaltaVia.Helpers
{
	/// <summary>
	/// ViewFrustum 
	/// </summary>
	public class ViewFrustum
	{
		#region Inner class enumerator
		/// <summary>
		/// Culling results, ordered from least to most visible.
		/// </summary>
		public enum Visibility
		{
			NotVisible,		// Not visible at all
			PartlyVisible,	// Partly visible, so some children need to be tested
			FullyVisible	// Completely visible, so all children are visible
		}
		#endregion

		#region Private variables
		// Constants for use with the plane array
		private const int cLeftPlane   = 0;
		private const int cRightPlane  = 1;
		private const int cTopPlane    = 2;
		private const int cBottomPlane = 3;
		private const int cNearPlane   = 4;
		private const int cFarPlane    = 5;

		private Plane[] mFrustumPlanes = new Plane[6];
		#endregion

		#region Constructor/Destructor
		public ViewFrustum()
		{
		}
		#endregion

		#region Update planes and culling
		/// <summary>
		/// Plane coefficients come from the columns of the combined view-projection matrix, negated
		/// so that each normal points out of the frustum. A positive signed distance therefore
		/// means the point is outside.
		/// </summary>
		public void UpdateFrustum(Matrix matViewProj)
		{
			// Left clipping plane 
			mFrustumPlanes[cLeftPlane].A = -(matViewProj.M14 + matViewProj.M11);
			mFrustumPlanes[cLeftPlane].B = -(matViewProj.M24 + matViewProj.M21);
			mFrustumPlanes[cLeftPlane].C = -(matViewProj.M34 + matViewProj.M31);
			mFrustumPlanes[cLeftPlane].D = -(matViewProj.M44 + matViewProj.M41);
			mFrustumPlanes[cLeftPlane].Normalize();

			// Right clipping plane 
			mFrustumPlanes[cRightPlane].A = -(matViewProj.M14 - matViewProj.M11);
			mFrustumPlanes[cRightPlane].B = -(matViewProj.M24 - matViewProj.M21);
			mFrustumPlanes[cRightPlane].C = -(matViewProj.M34 - matViewProj.M31);
			mFrustumPlanes[cRightPlane].D = -(matViewProj.M44 - matViewProj.M41);
			mFrustumPlanes[cRightPlane].Normalize();

			// Top clipping plane 
			mFrustumPlanes[cTopPlane].A = -(matViewProj.M14 - matViewProj.M12);
			mFrustumPlanes[cTopPlane].B = -(matViewProj.M24 - matViewProj.M22);
			mFrustumPlanes[cTopPlane].C = -(matViewProj.M34 - matViewProj.M32);
			mFrustumPlanes[cTopPlane].D = -(matViewProj.M44 - matViewProj.M42);
			mFrustumPlanes[cTopPlane].Normalize();

			// Bottom clipping plane 
			mFrustumPlanes[cBottomPlane].A = -(matViewProj.M14 + matViewProj.M12);
			mFrustumPlanes[cBottomPlane].B = -(matViewProj.M24 + matViewProj.M22);
			mFrustumPlanes[cBottomPlane].C = -(matViewProj.M34 + matViewProj.M32);
			mFrustumPlanes[cBottomPlane].D = -(matViewProj.M44 + matViewProj.M42);
			mFrustumPlanes[cBottomPlane].Normalize();

			// Near clipping plane 
			mFrustumPlanes[cNearPlane].A = -(matViewProj.M14 + matViewProj.M13);
			mFrustumPlanes[cNearPlane].B = -(matViewProj.M24 + matViewProj.M23);
			mFrustumPlanes[cNearPlane].C = -(matViewProj.M34 + matViewProj.M33);
			mFrustumPlanes[cNearPlane].D = -(matViewProj.M44 + matViewProj.M43);
			mFrustumPlanes[cNearPlane].Normalize();

			// Far clipping plane
			mFrustumPlanes[cFarPlane].A = -(matViewProj.M14 - matViewProj.M13);
			mFrustumPlanes[cFarPlane].B = -(matViewProj.M24 - matViewProj.M23);
			mFrustumPlanes[cFarPlane].C = -(matViewProj.M34 - matViewProj.M33);
			mFrustumPlanes[cFarPlane].D = -(matViewProj.M44 - matViewProj.M43);
			mFrustumPlanes[cFarPlane].Normalize();
		}

		/// <summary>
		/// This never returns PartlyVisible: a sphere that crosses a plane is reported as
		/// FullyVisible.
		/// </summary>
		public Visibility CullSphere(Vector3 sphereCenter, float sphereRadius)
		{
			for (int i=0; i<6; i++)
			{
				Vector3 planeNormal = new Vector3(mFrustumPlanes[i].A, mFrustumPlanes[i].B, mFrustumPlanes[i].C);
				float planeConstant = mFrustumPlanes[i].D;
				// The sphere is rejected only when its centre lies more than one radius outside
				// some plane.
				if (Vector3.Dot(planeNormal, sphereCenter) + planeConstant > sphereRadius)
					return Visibility.NotVisible;
			}
			return Visibility.FullyVisible;
		}

		public Visibility CullAABB(AABB boundingBox)
		{
			Vector3 negPoint;
			Vector3 posPoint;
			Vector3 planeNormal;
			float planeConstant;

			bool intersect = false;

			for (int i=0; i<6; i++)
			{
				// we determine which corners are most potentially 'outside'
				// and 'inside' the examined plane
				// Then we test if the 'outside' point is infront of the plane
				// if not: fine because no parts of the AABB are outside the frustum
				// else test the 'inside' point to determine if the boundingBox
				// is totally or partially within the frustum

				negPoint = boundingBox.Max;
				posPoint = boundingBox.Min;

				planeNormal = new Vector3(mFrustumPlanes[i].A, mFrustumPlanes[i].B, mFrustumPlanes[i].C);
				planeConstant = mFrustumPlanes[i].D;

				if (planeNormal.X > 0.0f)
				{
					negPoint.X = boundingBox.Min.X;
					posPoint.X = boundingBox.Max.X;
				}
				if (planeNormal.Y > 0.0f)
				{
					negPoint.Y = boundingBox.Min.Y;
					posPoint.Y = boundingBox.Max.Y;
				}
				if (planeNormal.Z > 0.0f)
				{
					negPoint.Z = boundingBox.Min.Z;
					posPoint.Z = boundingBox.Max.Z;
				}

				// completely outside this plane
				if (Vector3.Dot(planeNormal, negPoint) + planeConstant > 0.0f)
					return Visibility.NotVisible;
				// Some corner lies outside this plane while another lies inside, so the box
				// straddles it.
				if (Vector3.Dot(planeNormal, posPoint) + planeConstant > 0.0f)
					intersect = true;
			}

			if (intersect)
				return Visibility.PartlyVisible;
			else
				return Visibility.FullyVisible;
		}
		#endregion
	}
}
