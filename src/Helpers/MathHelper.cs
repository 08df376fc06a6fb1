namespace DaltaVia.Helpers
{
	/// <summary>
	/// Math functions the framework's math library lacks.
	/// </summary>
	public static class MathHelper
	{
		/// <summary>
		/// n! as a double, so the larger values of the spherical harmonic terms don't overflow.
		/// 0! and negative n give 1.
		/// </summary>
		public static double Factorial(int n)
		{
			double result = 1.0;
			for (int i = 2; i <= n; i++)
				result *= i;
			return result;
		}
	}
}
