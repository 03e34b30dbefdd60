namespace SeldaVik.Hud.Base.Layout
{
	/// <summary>
	/// Extension methods for <see cref="Alignment"/>.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class AlignmentExtensions
	{
		/// <summary>
		/// Extracts the HorizontalAlignment from an alignment enum
		/// </summary>
		/// <returns></returns>
		public static HorizontalAlignmnent Horizontal(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.TopLeft:
				case Alignment.MiddleLeft:
				case Alignment.BottomLeft:
					return HorizontalAlignmnent.Left;
					
				case Alignment.TopCenter:
				case Alignment.MiddleCenter:
				case Alignment.BottomCenter:
					return HorizontalAlignmnent.Center;
					
				// Every value not listed above, right-side ones included, gives Right.
				default:
					return HorizontalAlignmnent.Right;
			}
		}
		
		/// <summary>
		/// Extracts the VerticalAlignment from an alignment enum
		/// </summary>
		/// <returns></returns>
		public static VerticalAlignmnent Vertical(this Alignment alignment)
		{
			switch (alignment)
			{
				case Alignment.MiddleLeft:
				case Alignment.MiddleCenter:
				case Alignment.MiddleRight:
					return VerticalAlignmnent.Center;
					
				case Alignment.BottomLeft:
				case Alignment.BottomCenter:
				case Alignment.BottomRight:
					return VerticalAlignmnent.Bottom;
					
				// Every value not listed above, top ones included, gives Top.
				default:
					return VerticalAlignmnent.Top;
			}
		}
	}
}
