namespace SeldaVik.Hud.Base
{
	/// <summary>
	/// Marker attribute to indicate what widget properties are read-only.</summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ReadonlyPropertyAttribute : System.Attribute
	{
		/// <summary>Initializes a new instance of <see cref="ReadonlyPropertyAttribute"/>.</summary>
		public ReadonlyPropertyAttribute() { }
	}
}
