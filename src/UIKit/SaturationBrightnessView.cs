/*
 * Draws a saturation and brightness square and a ring at the control's cursor, drawing directly on
 * the Direct2D target of a FlareD2DRenderer. BuildBrush builds a small bitmap and bitmap brush
 * from BaseColor, and the brush is stretched over the control. Changing BaseColor, switching to a
 * target from another factory, or calling Dispose releases both, and the next Draw rebuilds them.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Maths;
using SeldaVik.UIKit.D2D;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public partial class SaturationBrightnessView : IElementRenderView<SliderSB>, IDisposable
	{
		private Color4 baseColor;

		private readonly SliderSB control;

		private Bitmap bitmap;

		private BitmapBrush brush;

		public Color4 BaseColor
		{
			get
			{
				return baseColor;
			}
			set
			{
				if (baseColor != value)
				{
					baseColor = value;
					// The brush and bitmap are derived from baseColor, so both are dropped here
					// and rebuilt lazily on the next Draw.
					if (brush != null)
					{
						brush.Dispose();
						brush = null;
					}
					if (bitmap != null)
					{
						bitmap.Dispose();
						bitmap = null;
					}
				}
			}
		}

		private Color[] colorTable = new Color[4];

		public float CircleWidth = 1f;

		public SaturationBrightnessView(SliderSB control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("slider");
			}
			this.control = control;
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			RectangleF bounds = control.Bounds;
			FlareD2DRenderer flareD2DRenderer = (FlareD2DRenderer)renderer;
			float borderWidth = renderer.CurrentStyle.BorderWidth;
			// A brush from another factory cannot be used on this target, so the bitmap and brush
			// are both released before BuildBrush runs.
			if (brush != null && brush.Factory.NativePointer != flareD2DRenderer.Target.Factory.NativePointer)
			{
				ReleaseResources();
			}
			BuildBrush(flareD2DRenderer);
			Ellipse ellipse = new Ellipse
			{
				Point = control.CursorPosition,
				RadiusX = control.CursorRadius,
				RadiusY = control.CursorRadius
			};
			// The brush is scaled to the control size and moved so the centres of the 2 by 2
			// bitmap's pixels land on the control's edges.
			brush.Transform = (Matrix3x2.Scaling(bounds.Width, bounds.Height) * Matrix3x2.Translation(bounds.X - bounds.Width / 2f, bounds.Y - bounds.Height / 2f));
			flareD2DRenderer.Target.FillRectangle(bounds, brush);
			// The ring is white when Value.Y is below 0.6 and black from 0.6 upward, so a Value.Y
			// of 0.5 gives a white ring and 0.6 gives a black one.
			Color4 color = (!(control.Value.Y < 0.6f)) ? Color4.Black : Color4.White;
			flareD2DRenderer.DrawEllipse(ellipse, color, CircleWidth);
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderWidth);
		}

		private void ReleaseResources()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}
			if (brush != null)
			{
				brush.Dispose();
				brush = null;
			}
		}

		public void Dispose()
		{
			ReleaseResources();
		}
	}
}
