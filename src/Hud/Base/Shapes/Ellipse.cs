using SharpDX;

namespace SeldaVik.Hud.Base.Shapes
{
	/// <summary>
	/// Stores properties of an ellipse
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public struct Ellipse
	{
		/// <summary>
		/// The center position of the ellipse
		/// </summary>
		public Vector2 Position;
		
		/// <summary>
		/// The radius of the ellipse
		/// </summary>
		public Vector2 Radius;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Shapes.Ellipse"/> class.
		/// </summary>
		/// <param name='position'>
		/// Position.
		/// </param>
		/// <param name='radius'>
		/// Radius.
		/// </param>
		public Ellipse(Vector2 position, float radius)
		{
			this.Position = position;
			// Both radii are set to the same value, so this constructor always makes a circle.
			this.Radius = new Vector2(radius);
		}
	}
}
