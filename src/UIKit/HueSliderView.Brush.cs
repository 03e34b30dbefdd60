using SeldaVik.UIKit.D2D;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;

namespace SeldaVik.UIKit
{
	public partial class HueSliderView
	{
		/// <summary>
		/// Builds the hue strips from the colour table once per target: a 360 by 1 bitmap for
		/// the horizontal brush and a 1 by 360 bitmap for the vertical one.
		/// </summary>
		private void BuildBrush(FlareD2DRenderer r)
		{
			if (horizontalBrush != null)
			{
				return;
			}
			hBitmap = CreateBitmap(r.Target, new Size2(w, 1), colorTable);
			vBitmap = CreateBitmap(r.Target, new Size2(1, w), colorTable);
			var properties = new BitmapBrushProperties
			{
				ExtendModeX = ExtendMode.Clamp,
				ExtendModeY = ExtendMode.Clamp,
				InterpolationMode = BitmapInterpolationMode.Linear
			};
			horizontalBrush = new BitmapBrush(r.Target, hBitmap, properties);
			verticalBrush = new BitmapBrush(r.Target, vBitmap, properties);
		}

		/// <summary>
		/// A bitmap of the given size from the colours, row by row.
		/// </summary>
		internal static Bitmap CreateBitmap(RenderTarget target, Size2 size, Color[] colors)
		{
			using (var data = DataStream.Create(colors, true, false))
			{
				return new Bitmap(target, size, new DataPointer(data.DataPointer, (int)data.Length), size.Width * 4,
					new BitmapProperties(new PixelFormat(Format.R8G8B8A8_UNorm, AlphaMode.Premultiplied)));
			}
		}
	}
}
