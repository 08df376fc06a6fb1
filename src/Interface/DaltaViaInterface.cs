/*
 * An empty class with a parameterless constructor and no state.
 */
namespace DaltaVia.Interface
{
	public class DaltaViaInterface
	{
		#region Private variables
		
		#endregion

		#region Constructor
		public DaltaViaInterface()
		{
		}
		#endregion
	}
}
