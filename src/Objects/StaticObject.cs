namespace DaltaVia.Objects{
	using DaltaVia.Managers;
	using Microsoft.DirectX.Direct3D;

	/// <summary>
	/// A static model.
	/// </summary>
	public class StaticObject{
		public ObjectAttributes Attributes;
		public Model ModelData;
		/// <summary>
		/// Stays null unless set elsewhere.
		/// </summary>
		public Effect RenderEffect = null;
	}
}
