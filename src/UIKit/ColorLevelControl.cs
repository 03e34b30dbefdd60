/*
 * Draws a swatch, 20 by 20 by default, filled with Color scaled by Value and outlined with the
 * styled widget border.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ColorLevelControl : SingleControlBase
	{
	    public SharpDX.Color4 Color;
	    public float Value;
		
		public ColorLevelControl()
		{
			this.SetBounds (0f, 0f, 20f, 20f);
		}

		protected override void OnDraw(IFlareUIRenderer renderer)
		{
		    // Scaling affects alpha too, so Value 0.5 halves every channel.
		    renderer.FillRectangle(Bounds, Color * Value);
			renderer.DrawRectangle(Bounds, eCustomBrush.WidgetBorder, renderer.CurrentStyle.BorderWidth);
		}
	}
}
