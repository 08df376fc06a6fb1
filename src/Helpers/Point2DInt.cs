namespace DaltaVia.Helpers
{
	/// <summary>
	/// A point with integer coordinates, e.g. a screen position in pixels.
	/// </summary>
	public struct Point2DInt
	{
		public int X;
		public int Y;

		public Point2DInt(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
