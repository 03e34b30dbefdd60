/*
 * Draws a two-axis slider as a boxed area with a round handle at the control's CursorPosition.
 * Crosshair lines through the handle are optional.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class SliderXYView : IElementRenderView<SliderXY>
	{
		private readonly SliderXY control;

		public SliderXYView(SliderXY control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			SharpDX.RectangleF bounds = control.Bounds;
			renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
			SharpDX.Direct2D1.Ellipse ellipse = new SharpDX.Direct2D1.Ellipse
			{
				Point = control.CursorPosition,
				RadiusX = control.CursorRadius,
				RadiusY = control.CursorRadius
			};
			if (control.DrawLine)
			{
				// The crosshair lines stop 1 unit short of each border edge so they do not paint
				// over it.
				renderer.DrawLine(bounds.Left + 1f, control.CursorPosition.Y, bounds.Right - 1f, control.CursorPosition.Y, eCustomBrush.WidgetLine, renderer.CurrentStyle.LineWidth);
				renderer.DrawLine(control.CursorPosition.X, bounds.Top + 1f, control.CursorPosition.X, bounds.Bottom - 1f, eCustomBrush.WidgetLine, renderer.CurrentStyle.LineWidth);
			}
			// The handle is filled last so it sits on top of the crosshair.
			renderer.FillEllipse(ellipse, eCustomBrush.WidgetControlPoint);
		}
	}
}
