/*
 * Draws a plain slider with a background, an optional filled active area up to the value, inner
 * and outer borders, and an optional handle bar at the value edge. Horizontal sliders can also
 * show the value text. The view keeps no state and uses only the renderer's brush-based calls.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class SliderView : IElementRenderView<Slider>
	{
		private readonly Slider control;

		public SliderView(Slider control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("slider");
			}
			this.control = control;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			SharpDX.RectangleF bounds = control.Bounds;
			SharpDX.RectangleF innerBounds = control.InnerBounds;
			SharpDX.RectangleF rect = innerBounds;
			float borderWidth = renderer.CurrentStyle.BorderWidth;
			if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
			{
				// The fill is scaled by the inner width here, so a NormalizedValue of 1 ends
				// exactly at the inner right edge. For example, Left 10, Width 100 and a value of
				// 0.25 give Right 35.
				rect.Right = rect.Left + control.NormalizedValue * innerBounds.Width;
			}
			else
			{
				// Vertical sliders fill from the bottom up.
				rect.Top = rect.Bottom - control.NormalizedValue * innerBounds.Height;
			}
			renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
			if (control.ShowActiveArea)
			{
				renderer.FillRectangle(rect, eCustomBrush.WidgetForeground);
			}
			renderer.DrawRectangle(innerBounds, eCustomBrush.WidgetBorder, borderWidth);
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderWidth);
			if (control.SliderWidth != 0f)
			{
				// The handle bar is SliderWidth thick, centred on the value edge, and inset by the
				// border width across the slider.
				float halfSliderWidth = control.SliderWidth * 0.5f;
				if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
				{
					SharpDX.RectangleF sliderRect = SharpDX.RectangleF.Empty;
					sliderRect.Top = rect.Top + borderWidth;
					sliderRect.Bottom = rect.Bottom - borderWidth;
					sliderRect.Left = rect.Right - halfSliderWidth;
					sliderRect.Right = rect.Right + halfSliderWidth;
					renderer.FillRectangle(sliderRect, eCustomBrush.WidgetControlPoint);
				}
				else
				{
					SharpDX.RectangleF sliderRect = SharpDX.RectangleF.Empty;
					// In the vertical case the value edge is rect.Top, so the bar straddles it.
					sliderRect.Top = rect.Top - halfSliderWidth;
					sliderRect.Bottom = rect.Top + halfSliderWidth;
					sliderRect.Left = rect.Left + borderWidth;
					sliderRect.Right = rect.Right - borderWidth;
					renderer.FillRectangle(sliderRect, eCustomBrush.WidgetControlPoint);
				}
			}
			// Vertical sliders never show the value text. The layout is resized to the outer
			// bounds before it is drawn.
			if (control.ShowValue && control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
			{
				control.CachedText.MaxWidth = bounds.Width;
				control.CachedText.MaxHeight = bounds.Height;
				renderer.DrawTextLayout(bounds.TopLeft, control.CachedText, eCustomBrush.WidgetText);
			}
		}
	}
}
