using Microsoft.DirectX;

namespace DaltaVia.Helpers
{
	/// <summary>
	/// Axis-aligned bounding box. A value type with public fields, so its corners can be set
	/// component by component where it is stored.
	/// </summary>
	public struct AABB
	{
		public Vector3 Min;
		public Vector3 Max;
	}
}
