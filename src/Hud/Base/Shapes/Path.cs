using SharpDX;

namespace SeldaVik.Hud.Base.Shapes
{
	/// <summary>
	/// Represents a resource to generate paths
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Path
	{
		/// <summary>
		/// Fields are set only in the constructor, so a path's kind, start and closed state do not
		/// change once made.
		/// </summary>
		private PathShapeKind shapeKind;
		private bool isClosed;
		private Vector2 startPosition;
		private PathElement[] elements;
		
		/// <summary>
		/// Gets the shape kind
		/// </summary>
		/// <value></value>
		public PathShapeKind ShapeKind
		{
			get
			{
				return shapeKind;
			}
		}
		
		/// <summary>
		/// Gets a boolean value specifying if this shape is closed or not
		/// </summary>
		/// <value></value>
		public bool IsClosed
		{
			get
			{
				return isClosed;
			}
		}
		
		/// <summary>
		/// Gets the start position.
		/// </summary>
		/// <value></value>
		public Vector2 StartPosition
		{
			get
			{
				return startPosition;
			}
		}
		
		/// <summary>
		/// Gets the elements.
		/// </summary>
		/// <value></value>
		public PathElement[] PathElements
		{
			get
			{
				return elements;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Path"/> class.
		/// </summary>
		/// <param name="startPosition">Start position.</param>
		/// <param name="shapeKind">Shape kind.</param>
		/// <param name="isClosed">If set to true, this path is closed.</param>
		/// <param name="data">Path data.</param>
		public Path(Vector2 startPosition, PathShapeKind shapeKind, bool isClosed, PathElement[] data)
		{
			this.startPosition = startPosition;
			// The array is stored by reference, so later changes by the caller show up in the path
			// and in geometry built from it afterwards.
			this.elements = data;
			this.shapeKind = shapeKind;
			this.isClosed = isClosed;
		}
	}
}
