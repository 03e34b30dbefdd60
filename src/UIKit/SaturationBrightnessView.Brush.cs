using SeldaVik.UIKit.D2D;
using SharpDX;
using SharpDX.Direct2D1;

namespace SeldaVik.UIKit
{
	public partial class SaturationBrightnessView
	{
		/// <summary>
		/// Builds a 2 by 2 bitmap, white and the base colour on top and black below, that the
		/// brush stretches linearly over the field: saturation grows to the right, brightness
		/// upwards.
		/// </summary>
		private void BuildBrush(FlareD2DRenderer r)
		{
			if (brush != null)
			{
				return;
			}
			colorTable[0] = Color.White;
			colorTable[1] = (Color)baseColor;
			colorTable[2] = Color.Black;
			colorTable[3] = Color.Black;
			bitmap = HueSliderView.CreateBitmap(r.Target, new Size2(2, 2), colorTable);
			brush = new BitmapBrush(r.Target, bitmap, new BitmapBrushProperties
			{
				ExtendModeX = ExtendMode.Clamp,
				ExtendModeY = ExtendMode.Clamp,
				InterpolationMode = BitmapInterpolationMode.Linear
			});
		}
	}
}
