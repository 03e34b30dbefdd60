namespace SeldaVik.Hud.Base
{
	/// <summary>
	/// Marker attribute to indicate what widget properties are editable.</summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class EditablePropertyAttribute : System.Attribute
	{
		/// <summary>Initializes a new instance of <see cref="EditablePropertyAttribute"/>.</summary>
		public EditablePropertyAttribute()
		{}
	}
}
