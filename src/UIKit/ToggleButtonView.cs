/*
 * Draws a ToggleButton as a background box, with an inner ActiveArea filled with SelectedBrush
 * while Value is true. The border's brush and width show keyboard focus. Two fill option structs
 * and one outline struct are set up in the constructor and reused on every frame; Draw changes
 * only the inner fill brush and the outline width.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ToggleButtonView : IElementRenderView<ToggleButton>
	{
		private readonly ToggleButton control;

		private FillShapeOptions fillOptions;

		private FillShapeOptions innerFillOptions;

		private DrawShapeOptions drawOptions;

		public ToggleButtonView(ToggleButton control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
			fillOptions.UseCustomColor = false;
			fillOptions.FillBrush = eCustomBrush.WidgetBackground;
			innerFillOptions.UseCustomColor = false;
			innerFillOptions.FillBrush = eCustomBrush.WidgetBackground;
			drawOptions.BrushKind = BrushKind.Default;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				SharpDX.RectangleF activeArea = control.ActiveArea;
				renderer.FillRectangle(ref bounds, ref fillOptions);
				if (control.Value)
				{
					// SelectedBrush is read on every frame, so changing it on the control takes
					// effect on the next draw.
					innerFillOptions.FillBrush = control.SelectedBrush;
					renderer.FillRectangle(ref activeArea, ref innerFillOptions);
				}
				// The outline width follows the current style on each frame, and the focus border
				// or plain border is then drawn over it.
				drawOptions.BorderWidth = renderer.CurrentStyle.BorderWidth;
				renderer.DrawRectangle(ref bounds, ref drawOptions);
				if (control == InteractionContext.Keyboard.FocusedElement)
				{
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetFocusedBorder, renderer.CurrentStyle.FocusedBorderWidth);
				}
				else
				{
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
				}
				if (control.ShowName && control.CachedText != null)
				{
					control.CachedText.MaxWidth = bounds.Width;
					control.CachedText.MaxHeight = bounds.Height;
					renderer.DrawTextLayout(bounds.TopLeft, control.CachedText, eCustomBrush.WidgetText);
				}
			}
		}
	}
}
