/*
 * Draws a slider over a black-to-BaseColor gradient and marks its value with two triangles at the
 * value edge, drawing directly on the Direct2D target behind a FlareD2DRenderer. BuildBrush
 * creates the gradient brush lazily and keeps it between frames. Changing BaseColor, moving or
 * resizing the control, or drawing with a target from another factory drops the brush, and the
 * next Draw rebuilds it. Draw needs a renderer that is a FlareD2DRenderer, because the cast throws
 * otherwise.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using SeldaVik.UIKit.D2D;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class GradientSliderView : IElementRenderView<Slider>
	{
		private Color4 baseColor;

		private readonly Slider control;

		private GradientStopCollection gradients;

		private LinearGradientBrush linearBrush;

		public Color4 BaseColor
		{
			get
			{
				return baseColor;
			}
			set
			{
				// Only a real change drops the cached brush; assigning the same colour keeps it.
				// BuildBrush always creates the stops and the brush together, so gradients is set
				// whenever linearBrush is.
				if (baseColor != value)
				{
					baseColor = value;
					if (linearBrush != null)
					{
						gradients.Dispose();
						gradients = null;
						linearBrush.Dispose();
						linearBrush = null;
					}
				}
			}
		}

		public bool ClipToBounds = true;

		public float SliderHeight = 7f;

		public GradientSliderView(Slider control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("slider");
			}
			this.control = control;
			// BuildBrush bakes the gradient end points from Bounds, so the brush has to be rebuilt
			// whenever the bounds change.
			this.control.BoundsChanged += Control_BoundsChanged;
			baseColor = Color4.White;
		}

		private void Control_BoundsChanged(object sender, EventArgs e)
		{
			if (linearBrush != null)
			{
				if (gradients != null)
				{
					gradients.Dispose();
					gradients = null;
				}
				linearBrush.Dispose();
				linearBrush = null;
			}
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			RectangleF bounds = control.Bounds;
			RectangleF innerBounds = control.InnerBounds;
			if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
			{
				// The value edge starts at the inner left edge but is scaled by the outer width.
				// For example, Left 10, NormalizedValue 0.5 and Width 200 put Right at 110.
				innerBounds.Right = innerBounds.Left + control.NormalizedValue * bounds.Width;
			}
			else
			{
				innerBounds.Top = innerBounds.Bottom - control.NormalizedValue * bounds.Height;
			}
			FlareD2DRenderer flareD2DRenderer = (FlareD2DRenderer)renderer;
			float borderWidth = renderer.CurrentStyle.BorderWidth;
			// Direct2D resources belong to the factory that made them, so a brush from a different
			// factory is disposed before this target uses it.
			if (linearBrush != null && linearBrush.Factory.NativePointer != flareD2DRenderer.Target.Factory.NativePointer)
			{
				linearBrush.GradientStopCollection.Dispose();
				linearBrush.Dispose();
				linearBrush = null;
			}
			// Does nothing when the brush survived; otherwise it recreates both the gradient stops
			// and the brush.
			BuildBrush(flareD2DRenderer);
			flareD2DRenderer.Target.FillRectangle(bounds, linearBrush);
			if (ClipToBounds)
			{
				// The clip keeps the triangle markers, which reach SliderWidth beyond the value
				// edge, inside the control.
				flareD2DRenderer.Target.PushAxisAlignedClip(bounds, AntialiasMode.PerPrimitive);
			}
			// A SliderWidth of 0 hides the markers. Each triangle spans SliderWidth on either side
			// of the value edge and is SliderHeight deep: one points up from the bottom edge and
			// one points down from the top.
			if (control.SliderWidth != 0f)
			{
				Vector2[] points = new Vector2[3]
				{
					new Vector2(innerBounds.Right + control.SliderWidth, innerBounds.Bottom),
					new Vector2(innerBounds.Right, innerBounds.Bottom - SliderHeight),
					new Vector2(innerBounds.Right - control.SliderWidth, innerBounds.Bottom)
				};
				renderer.FillLinePath(points, renderer.CurrentStyle.Background, true);
				points = new Vector2[3]
				{
					new Vector2(innerBounds.Right + control.SliderWidth, innerBounds.Top),
					new Vector2(innerBounds.Right, innerBounds.Top + SliderHeight),
					new Vector2(innerBounds.Right - control.SliderWidth, innerBounds.Top)
				};
				renderer.FillLinePath(points, renderer.CurrentStyle.Background, true);
			}
			if (ClipToBounds)
			{
				flareD2DRenderer.Target.PopAxisAlignedClip();
			}
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderWidth);
		}

		private void BuildBrush(FlareD2DRenderer r)
		{
			if (linearBrush == null)
			{
				gradients = new GradientStopCollection(r.Target, new GradientStop[2]
				{
					new GradientStop
					{
						// Position 1 is the end point, so the colour runs from black at the left
						// edge to baseColor at the right edge.
						Color = baseColor,
						Position = 1f
					},
					new GradientStop
					{
						Color = Color.Black,
						Position = 0f
					}
				});
				// The gradient runs horizontally along the top of the bounds whatever the
				// Orientation.
				linearBrush = new LinearGradientBrush(r.Target, new LinearGradientBrushProperties
				{
					StartPoint = new Vector2(control.Bounds.X, control.Bounds.Y),
					EndPoint = new Vector2(control.Bounds.X + control.Bounds.Width, control.Bounds.Y)
				}, gradients);
			}
		}
	}
}
