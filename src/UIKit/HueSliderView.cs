/*
 * Draws a slider over a full hue spectrum and marks its value with two triangles, drawing directly
 * on the Direct2D target of a FlareD2DRenderer. The constructor computes a table of 360 fully
 * saturated colours once. BuildBrush builds the bitmaps and bitmap brushes for each orientation,
 * and they are kept across frames. They are released when the target's factory changes and on
 * Dispose; ReleaseResources nulls every field so a later Draw can build them again.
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
	public partial class HueSliderView : IElementRenderView<Slider>, IDisposable
	{
		private readonly Slider control;

		private Color[] colorTable;

		private const int w = 360;

		private Bitmap hBitmap;

		private Bitmap vBitmap;

		private BitmapBrush horizontalBrush;

		private BitmapBrush verticalBrush;

		public float SliderHeight = 7f;

		public bool ClipToBounds = true;

		public HueSliderView(Slider control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("slider");
			}
			this.control = control;
			// Index i holds hue i/360 at saturation 1 and lightness 0.5, so index 0 is pure red
			// and index 120 is pure green.
			colorTable = new Color[w];
			for (int i = 0; i < 360; i++)
			{
				Color4 color = ColorSpaces.HSLToRGB(i / 360f, 1f, 0.5f, 1f);
				colorTable[i] = (Color)color;
			}
		}

		public void Draw(IFlareUIRenderer renderer)
		{
			RectangleF bounds = control.Bounds;
			RectangleF innerBounds = control.InnerBounds;
			RectangleF valueBounds = innerBounds;
			if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
			{
				// The value edge starts at the inner left edge but is scaled by the outer width,
				// the same as in the gradient slider.
				valueBounds.Right = valueBounds.Left + control.NormalizedValue * bounds.Width;
			}
			else
			{
				valueBounds.Top = valueBounds.Bottom - control.NormalizedValue * bounds.Height;
			}
			FlareD2DRenderer flareD2DRenderer = (FlareD2DRenderer)renderer;
			float borderWidth = renderer.CurrentStyle.BorderWidth;
			// Resources made by another factory cannot be used with this target, so all of them
			// are released and then rebuilt.
			if (horizontalBrush != null && horizontalBrush.Factory.NativePointer != flareD2DRenderer.Target.Factory.NativePointer)
			{
				ReleaseResources();
			}
			BuildBrush(flareD2DRenderer);
			if (control.Orientation == Hud.Base.Layout.Orientation.Horizontal)
			{
				// Scaling by innerBounds.Width / 360 stretches the 360-unit strip to the inner
				// width; with a width of 180, each hue covers half a unit. The translation lines
				// hue 0 up with the inner left edge.
				horizontalBrush.Transform = (Matrix3x2.Scaling(innerBounds.Width / 360f, 1f) * Matrix3x2.Translation(innerBounds.X, 0f));
				flareD2DRenderer.Target.FillRectangle(innerBounds, horizontalBrush);
			}
			else
			{
				// The vertical brush scales the strip to the inner height on the Y axis, starting
				// at the inner top edge.
				verticalBrush.Transform = (Matrix3x2.Scaling(1f, innerBounds.Height / 360f) * Matrix3x2.Translation(0f, innerBounds.Y));
				flareD2DRenderer.Target.FillRectangle(innerBounds, verticalBrush);
			}
			if (ClipToBounds)
			{
				flareD2DRenderer.Target.PushAxisAlignedClip(bounds, AntialiasMode.PerPrimitive);
			}
			// Each marker triangle is twice SliderWidth across its base and SliderHeight deep, and
			// it is placed on the value rectangle's right edge.
			if (control.SliderWidth != 0f && control.SliderWidth != 0f)
			{
				Vector2[] points = new Vector2[3]
				{
					new Vector2(valueBounds.Right + control.SliderWidth, valueBounds.Bottom),
					new Vector2(valueBounds.Right, valueBounds.Bottom - SliderHeight),
					new Vector2(valueBounds.Right - control.SliderWidth, valueBounds.Bottom)
				};
				renderer.FillLinePath(points, renderer.CurrentStyle.Background, true);
				points = new Vector2[3]
				{
					new Vector2(valueBounds.Right + control.SliderWidth, valueBounds.Top),
					new Vector2(valueBounds.Right, valueBounds.Top + SliderHeight),
					new Vector2(valueBounds.Right - control.SliderWidth, valueBounds.Top)
				};
				renderer.FillLinePath(points, renderer.CurrentStyle.Background, true);
			}
			if (ClipToBounds)
			{
				flareD2DRenderer.Target.PopAxisAlignedClip();
			}
			renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, borderWidth);
		}

		/// <summary>
		/// Each resource is disposed and then nulled, so a second call, such as Dispose after a
		/// factory change, does nothing.
		/// </summary>
		private void ReleaseResources()
		{
			if (horizontalBrush != null)
			{
				horizontalBrush.Dispose();
				horizontalBrush = null;
			}
			if (verticalBrush != null)
			{
				verticalBrush.Dispose();
				verticalBrush = null;
			}
			if (hBitmap != null)
			{
				hBitmap.Dispose();
				hBitmap = null;
			}
			if (vBitmap != null)
			{
				vBitmap.Dispose();
				vBitmap = null;
			}
		}

		public void Dispose()
		{
			ReleaseResources();
		}
	}
}
