/*
 * Draws a bang button as a rectangle filled by its active and hover state, with one icon glyph
 * drawn over it.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class IconBangButtonView : IElementRenderView<BangButton>
	{
		private readonly BangButton control;

		private readonly string ch;

		public IconBangButtonView(BangButton control, string c)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
			ch = c;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				eCustomBrush brush = eCustomBrush.WidgetBackground;
				// Active takes precedence over hover.
				if (control.IsActive)
				{
					brush = eCustomBrush.WidgetForeground;
				}
				else if (control.IsHover)
				{
					brush = eCustomBrush.WidgetHover;
				}
				renderer.FillRectangle(bounds, brush);
				// The glyph fills the whole bounds with the text brush, and no border or focus
				// outline is drawn.
				renderer.DrawIcon(ch, bounds, eCustomBrush.WidgetText);
			}
		}
	}
}
