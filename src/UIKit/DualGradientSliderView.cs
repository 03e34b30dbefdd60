using System;
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.UIKit.D2D;


namespace SeldaVik.UIKit {
	/// <summary>
	/// Slider provider for a double gradient slider.
	/// </summary>
	public class DualGradientSliderView : IElementRenderView<Slider>, IDisposable {
		private Color4 startColor;
		private Color4 endColor;
		private readonly Slider control;
		private GradientStopCollection gradients;
		private LinearGradientBrush linearBrush;
		/// <summary>
		/// Vertical slider border height for vertical sliders.
		/// </summary>
		public float SliderHeight;
		/// <summary>
		/// Clip active area to the bounds of the control
		/// </summary>
		public bool ClipToBounds;

		/// <summary>
		/// True to apply alpha to the brush
		/// </summary>
		public bool ApplyAlpha;

		/// <summary>
		/// Gets the target slider
		/// </summary>
		public Slider Slider {
			get { return control; }
		}

		/// <summary>
		/// Gets or sets the start color of the active area of the slider.
		/// </summary>
		public Color4 StartColor {
			get { return startColor; }
			set {
				if (startColor != value) {
					startColor = value;
					if (linearBrush != null) {
						// The brush bakes in the colours, so it is rebuilt on the next Draw. The
						// stop collection is disposed with it.
						gradients.Dispose();
						linearBrush.Dispose();
						linearBrush = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the end color of the active area of the slider.
		/// </summary>
		public Color4 EndColor {
			get { return endColor; }
			set {
				if (endColor != value) {
					endColor = value;
					if (linearBrush != null) {
						gradients.Dispose();
						linearBrush.Dispose();
						linearBrush = null;
					}
				}
			}
		}

		/// <summary>
		/// Constructs a new <see cref="DualGradientSliderView"/>.
		/// </summary>
		/// <param name="control">Target control</param>
		public DualGradientSliderView(Slider control) {
			SliderHeight = 7f;
			ClipToBounds = true;

			if (control == null) {
				throw new ArgumentNullException("slider");
			}
			this.control = control;
			this.control.BoundsChanged += Control_BoundsChanged;


			startColor = Color4.White;
			endColor = Color4.Black;
		}

		/// <summary>
		/// The gradient end points are taken from the control's bounds when the brush is built, so
		/// a resize needs a new brush.
		/// </summary>
		private void Control_BoundsChanged(object sender, EventArgs e) {
			if (linearBrush != null) {
				gradients.Dispose();
				linearBrush.Dispose();
				linearBrush = null;
			}
		}

		#region IElementRenderView<Slider> Members

		/// <summary>
		/// Draws the specified <see cref="Slider"/>.
		/// </summary>
		/// <param name="renderer">Target renderer</param>
		public void Draw(IFlareUIRenderer renderer) {
			var bounds = control.Bounds;
			var innerBounds = control.InnerBounds; ;

			if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal) {
				// Only the far edge moves. Example: NormalizedValue 0.25 and width 200 put Right
				// 50 past Left.
				innerBounds.Right = innerBounds.Left + (control.NormalizedValue * bounds.Width);
			} else {
				innerBounds.Top = innerBounds.Bottom - (control.NormalizedValue * bounds.Height);
			}

			// Works only with the Direct2D renderer. Any other renderer makes this cast throw.
			var r = (FlareD2DRenderer)renderer;
			var borderLinw = renderer.CurrentStyle.BorderWidth;
			// Direct2D resources belong to the factory that created them. A brush from an earlier
			// factory is dropped and built again for the current target.
			if (linearBrush != null && linearBrush.Factory.NativePointer != r.Target.Factory.NativePointer) {
				linearBrush.GradientStopCollection.Dispose();
				linearBrush.Dispose();
				linearBrush = null;
			}

			BuildBrush(r);

			// The gradient fills the whole control. The value is shown only by the triangle
			// markers.
			r.Target.FillRectangle(bounds, linearBrush);

			if (ClipToBounds) {
				// The markers can reach SliderWidth past the value edge, so the clip keeps them
				// within the control. Every push must be matched by the pop below, even when
				// nothing is drawn between them.
				r.Target.PushAxisAlignedClip(bounds, AntialiasMode.PerPrimitive);
			}


			if (control.SliderWidth != 0 && control.SliderWidth != 0) {
				var triangleOpts = new[] {
						new Vector2(innerBounds.Right + control.SliderWidth, innerBounds.Bottom),
						new Vector2(innerBounds.Right, innerBounds.Bottom - SliderHeight),
						new Vector2(innerBounds.Right - control.SliderWidth, innerBounds.Bottom)
					};

				renderer.FillLinePath(triangleOpts, renderer.CurrentStyle.Background, true);

				triangleOpts = new[] {
						new Vector2(innerBounds.Right + control.SliderWidth, innerBounds.Top),
						new Vector2(innerBounds.Right, innerBounds.Top  + SliderHeight),
						new Vector2(innerBounds.Right - control.SliderWidth, innerBounds.Top)
					};

				renderer.FillLinePath(triangleOpts, renderer.CurrentStyle.Background, true);
			}

			if (ClipToBounds) {
				r.Target.PopAxisAlignedClip();
			}

			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderLinw);
		}

		#endregion

		private void BuildBrush(FlareD2DRenderer r) {
			if (linearBrush == null) {
				Color4 fColor = startColor;
				Color4 bColor = endColor;

				// Unless ApplyAlpha is set, both colours are forced opaque.
				if (!ApplyAlpha) {
					fColor.Alpha = 1f;
					bColor.Alpha = 1f;
				}

				gradients = new GradientStopCollection(r.Target, new[] {
						new GradientStop{
							Color = fColor,
							Position = 0f
						},
						new GradientStop{
							Color = bColor,
							Position = 1f
						}
					});

				// The gradient always runs left to right across the control, also for vertical
				// sliders.
				linearBrush = new LinearGradientBrush(r.Target, new LinearGradientBrushProperties {
					StartPoint = new Vector2(control.Bounds.X, control.Bounds.Y),
					EndPoint = new Vector2(control.Bounds.X + control.Bounds.Width, control.Bounds.Y)
				}, gradients);
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes the brush resources
		/// </summary>
		public void Dispose() {
			// The view subscribes to BoundsChanged and stays subscribed after Dispose, so a later
			// bounds change runs the handler again. The handler only disposes when a brush exists,
			// and none does after Dispose.
			if (linearBrush != null) {
				gradients.Dispose();
				linearBrush.Dispose();
				linearBrush = null;
			}
		}

		#endregion
	}
}
