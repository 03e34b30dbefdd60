using System;
using SharpDX;

namespace SeldaVik.UIKit {
	/// <summary>
	/// Slider render provider for a equalizer ui
	/// </summary>
	public class EqualizerSliderView : IElementRenderView<Slider> {
		private readonly Slider control;

		/// <summary>
		/// Constructs a new <see cref="EqualizerSliderView"/>
		/// </summary>
		/// <param name="control">Target control</param>
		public EqualizerSliderView(Slider control) {
			if (control == null) {
				throw new ArgumentNullException("slider");
			}
			this.control = control;
		}

		/// <summary>
		/// True to draw line helpers for a slider
		/// </summary>
		public bool DrawLineHelpers { get; set; }

		#region IElementRenderView<Slider> Members

		/// <summary>
		/// Draws the specified <see cref="Slider"/>.
		/// </summary>
		/// <param name="renderer">Target renderer</param>
		public void Draw(IFlareUIRenderer renderer) {
			var bounds = control.Bounds;
			var innerBounds = control.InnerBounds;

			RectangleF value = innerBounds;
			var borderLinw = renderer.CurrentStyle.BorderWidth;

			//Calculate center
			float heightHalf = bounds.Bottom - bounds.Top;
			// Half of the full height, offset by the top of the bounds to give the y coordinate of the centre.
			heightHalf = bounds.Top + heightHalf / 2f;

			// In both branches one edge lies on heightHalf and the other at heightHalf + Value *
			// innerHeight / 2. Example: height 100, inner height 80 and Value 0.5 give edges at 50
			// and 70.
			if (control.Value < 0) {
				value.Top = heightHalf;
				value.Bottom = heightHalf + (control.Value * innerBounds.Height * 0.5f);
			} else {
				var normalValue = -control.Value;
				value.Bottom = heightHalf;
				value.Top = heightHalf - (normalValue * innerBounds.Height * 0.5f);
			}

			renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);

			if (control.ShowActiveArea) {
				renderer.FillRectangle(value, eCustomBrush.WidgetForeground);
			}

			renderer.DrawRectangle(innerBounds, eCustomBrush.WidgetBorder, borderLinw);
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderLinw);

			if (DrawLineHelpers) {
				//Calculate center
				heightHalf = bounds.Bottom - bounds.Top;
				heightHalf = bounds.Top + heightHalf / 2f;

				if (control.Value < 0) {
					renderer.DrawLine(value.Left, value.Top, value.Right, value.Top, eCustomBrush.WidgetLine);
				} else {
					renderer.DrawLine(value.Left, value.Bottom, value.Right, value.Bottom, eCustomBrush.WidgetLine);
				}

				renderer.DrawLine(value.Left, heightHalf, value.Right, heightHalf, eCustomBrush.WidgetLine);
			}

			// A SliderWidth of zero draws no marker.
			if (control.SliderWidth != 0) {
				// The marker is centred on the value edge. Example: SliderWidth 6 spans 3 on each
				// side.
				var size = control.SliderWidth * 0.5f;
				if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal) {
					RectangleF point = RectangleF.Empty;
					// The marker is inset by the border width so the border lines stay visible.
					point.Top = value.Top + borderLinw;
					point.Bottom = value.Bottom - borderLinw;
					point.Left = value.Right - size;
					point.Right = value.Right + size;
					renderer.FillRectangle(point, eCustomBrush.WidgetControlPoint);
				}
				else
				{
					RectangleF point = RectangleF.Empty;
					point.Top = value.Top - size;
					point.Bottom = value.Top + size;
					point.Left = value.Left + borderLinw;
					point.Right = value.Right - borderLinw;
					renderer.FillRectangle(point, eCustomBrush.WidgetControlPoint);
				}
			}
		}

		#endregion
	}
}
