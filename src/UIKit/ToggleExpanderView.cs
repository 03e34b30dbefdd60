/*
 * Draws an expander arrow for a toggle button, a triangle inset 3 pixels from the bounds and
 * filled with the style's background brush, pointing down when Value is true and right when false.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ToggleExpanderView : IElementRenderView<ToggleButton>
	{
		private ToggleButton toggleButton;

		public ToggleExpanderView(ToggleButton b)
		{
			// No null check, so a null button fails on the first Draw.
			toggleButton = b;
		}

		/// <summary>
		/// IsVisible is not checked, so the arrow is drawn whenever Draw is called.
		/// </summary>
		public void Draw(IFlareUIRenderer renderer)
		{
			RectangleF bounds = toggleButton.Bounds;
			if (toggleButton.Value)
			{
				// For bounds at 0,0 sized 20 by 20, the tip is (10,17) and the base runs from
				// (17,3) to (3,3).
				Vector2[] points = new Vector2[3]
				{
					new Vector2(bounds.Center.X, bounds.Bottom - 3f),
					new Vector2(bounds.Right - 3f, bounds.Top + 3f),
					new Vector2(bounds.Left + 3f, bounds.Top + 3f)
				};
				renderer.FillLinePath(points, renderer.CurrentStyle.Background, true);
			}
			else
			{
				Vector2[] points2 = new Vector2[3]
				{
					new Vector2(bounds.Right - 3f, bounds.Center.Y),
					new Vector2(bounds.Left + 3f, bounds.Top + 3f),
					new Vector2(bounds.Left + 3f, bounds.Bottom - 3f)
				};
				renderer.FillLinePath(points2, renderer.CurrentStyle.Background, true);
			}
		}
	}
}
