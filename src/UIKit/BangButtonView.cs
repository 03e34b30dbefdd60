/*
 * Draws a BangButton as a filled box with a border and an optional caption. Each Draw call reads
 * all of the button's state from the wrapped control. The only thing the view keeps itself is the
 * text alignment.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class BangButtonView : IElementRenderView<BangButton>
	{
		private readonly BangButton control;

		public Alignment TextAlignment = Alignment.MiddleCenter;

		public BangButtonView(BangButton control)
			: this(control, Alignment.MiddleCenter)
		{
		}

		public BangButtonView(BangButton control, Alignment textAlignment)
		{
			// Null is rejected up front so Draw can dereference control without further checks.
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}
			this.control = control;
			TextAlignment = textAlignment;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			if (control.IsVisible)
			{
				SharpDX.RectangleF bounds = control.Bounds;
				eCustomBrush brush = eCustomBrush.WidgetBackground;
				// Active wins over hover, so a pressed button under the pointer gets the
				// foreground brush rather than the hover one.
				if (control.IsActive)
				{
					brush = eCustomBrush.WidgetForeground;
				}
				else if (control.IsHover)
				{
					brush = eCustomBrush.WidgetHover;
				}
				renderer.FillRectangle(bounds, brush);
				if (control == InteractionContext.Keyboard.FocusedElement)
				{
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetFocusedBorder);
				}
				else
				{
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
				}
				if (control.ShowName && control.CachedText != null)
				{
					// The layout is limited to the current bounds on every frame, so a resized
					// button wraps or clips its caption to the new size.
					control.CachedText.MaxWidth = bounds.Width;
					control.CachedText.MaxHeight = bounds.Height;
					renderer.DrawTextLayout(bounds.TopLeft, control.CachedText, eCustomBrush.WidgetText);
				}
			}
		}
	}
}
