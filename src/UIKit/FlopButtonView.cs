/*
 * Draws a FlopButton whose fill shows its boolean Value. One fill option struct and one outline
 * option struct are reused across frames. The control can replace the caption drawing with its own
 * delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class FlopButtonView : IElementRenderView<FlopButton>
	{
		private readonly FlopButton control;

		private FillShapeOptions fillOptions;

		private DrawShapeOptions drawOptions;

		public FlopButtonView(FlopButton control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
			fillOptions.UseCustomColor = false;
			drawOptions = DrawShapeOptions.Default;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				// A true Value gives the foreground brush whatever the hover state; otherwise
				// hover picks WidgetHover and rest picks WidgetBackground.
				fillOptions.FillBrush = ((!control.Value) ? ((!control.IsHover) ? eCustomBrush.WidgetBackground : eCustomBrush.WidgetHover) : eCustomBrush.WidgetForeground);
				renderer.FillRectangle(ref bounds, ref fillOptions);
				renderer.DrawRectangle(ref bounds, ref drawOptions);
				if (control.ShowCaption && control.CachedText != null)
				{
					if (control.TextDrawAction == null)
					{
						control.CachedText.MaxWidth = bounds.Width;
						control.CachedText.MaxHeight = bounds.Height;
						renderer.DrawTextLayout(bounds.TopLeft, control.CachedText, eCustomBrush.WidgetText);
					}
					else
					{
						// A supplied TextDrawAction takes over the caption entirely: CachedText is
						// neither resized nor drawn, and the delegate gets the raw Caption and the
						// bounds.
						control.TextDrawAction(control.Caption, renderer, bounds);
					}
				}
			}
		}
	}
}
