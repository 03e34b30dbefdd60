/*
 * Draws a press button as a rectangle filled by its pressed and hover state, then outlined with
 * the widget border; no caption is drawn.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class PressButtonView : IElementRenderView<PressButton>
	{
		private readonly PressButton control;

		public PressButtonView(PressButton control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			// An invisible button draws nothing, not even its border.
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				eCustomBrush brush = eCustomBrush.WidgetBackground;
				// Pressed takes precedence over hover, so holding the button keeps the foreground
				// fill while the pointer moves.
				if (control.IsPressed)
				{
					brush = eCustomBrush.WidgetForeground;
				}
				else if (control.IsHover)
				{
					brush = eCustomBrush.WidgetHover;
				}
				renderer.FillRectangle(bounds, brush);
				// The border comes after the fill so the fill does not cover it.
				renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
			}
		}
	}
}
