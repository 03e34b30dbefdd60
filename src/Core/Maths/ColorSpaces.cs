/*
 * Converts colours between RGB and the HSV and HSL models, with hue expressed as a fraction of a
 * turn in 0..1 rather than in degrees. Scalar methods return the channels through out parameters.
 * The Color4 overloads wrap those methods and copy alpha through unchanged. In the HSV Color4
 * overloads, hue, saturation and value are carried in the Red, Green and Blue fields.
 * TryParseHTMLCode reads hex colour codes into Color4.
 */
using System;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ColorSpaces
    {
		/// <summary>
		/// For example, (1, 0.5, 0) gives value 1, saturation 1 and hue 0.5/6 ≈ 0.083.
		/// </summary>
		public static bool RGBToHSV(float red, float green, float blue, out float hue, out float saturation, out float value)
		{
			float min = Math.Min( red, Math.Min( green, blue ) );
			value = Math.Max( red, Math.Max( green, blue ) );

			float delta = value - min;

			// Grey and black have no defined hue. Hue and saturation become 0 and the method
			// returns false, but value is still set.
			if(delta == 0 || value == 0)
			{
				saturation = 0;
				hue = 0;
				return false;
			}

			saturation = delta / value;

			if(red == value)
				hue = ((green - blue) / (6f * delta));
			else if(green == value)
				hue = 2f / 6f + (blue - red) / delta / 6f;
			else
				hue = 4f / 6f + (red - green) / delta / 6f;
		    
			// When red is the maximum and blue exceeds green, hue is negative, so adding 1 wraps
			// it into 0..1.
			if(hue < 0.0)
				hue += 1.0f;

			return true;
		}

		public static bool RGBToHSL(float red, float green, float blue, out float hue, out float saturation, out float luminance)
		{
			hue = 0;
			saturation = 0;
			luminance = 0;

			float max = System.Math.Max(red, green);
			max = System.Math.Max(max, blue);

			float min = System.Math.Min(red, green);
			min = System.Math.Min(min, blue);
		
			// Luminance is the midpoint of the largest and smallest channels; a luminance of 0 or
			// below means black, which returns false with all outputs 0 except luminance.
			luminance = (min + max) * .5f;

			if(luminance <= 0)
				return false;

			float delta = max - min;

			saturation = delta;

			// Zero spread means grey, which returns false with hue and saturation left at 0.
			// Otherwise the spread is divided by max+min up to half luminance, and by 2-max-min
			// above it; (1, 0.5, 0) gives luminance 0.5 and saturation 1.
			if(saturation > 0f)
				saturation /= luminance <= 0.5F ? max + min : 2 - max - min;
			else
				return false;

			float rnorm = (max - red) / delta;
			float gnorm = (max - green) / delta;
			float bnorm = (max - blue) / delta;

			// Each channel's distance below the maximum, scaled by the spread, places hue within
			// one sixth of the wheel. For (1, 0.5, 0), gnorm 0.5 gives 1 - 0.5 = 0.5, and dividing
			// by 6 gives ≈ 0.083, the same hue RGBToHSV returns.
			if(red == max)
				hue = (green != min) ? 1f - gnorm : 5f + bnorm;
			else if(green == max)
				hue = (blue != min) ? 3f - bnorm : 1f + rnorm;
			else
				hue = (red != min) ? 5f - rnorm : 3f + gnorm;
		    
			hue /= 6.0f;

			// Red maximum with green at minimum can reach 6/6 = 1, which is wrapped back to 0.
			hue = hue >= 1f ? hue - 1.0f : hue;

			return true;
		}

		public static void HSVToRGB(float hue, float saturation, float value, out float red, out float green, out float blue)
		{
		    // Zero saturation leaves a grey of the given value in every channel.
		    blue = red = green = value;

		    if(saturation != 0f)
		    {
		        // Dropping the whole turns maps any hue, negative included, into 0..1; for
		        // example, -0.25 becomes 0.75.
		        hue -= (float)Math.Truncate(hue);
		        if (hue < 0f)
		            hue += 1f;
		        
		        float p = value * (1f - saturation);
		        hue *= 6f;
		        // The sector i (0 to 5) picks which channel is at value, which at p, and which
		        // ramps: q rises through the sector and temp2 falls. For hue ≈ 0.083, s 1 and v 1:
		        // i 0, f 0.5, q 0.5, so (1, 0.5, 0).
		        int i = (int)Math.Truncate(hue);
		        float f = hue - i;
		        float temp1 = value * saturation * f;
		        float q = p + temp1;
		        float temp2 = value - temp1;
		        
		        switch (i)
		        {
		            case 0:
		                red = value;
		                green = q;
		                blue = p;
		                break;
		            
		            case 1:
		                red = temp2;
		                green = value;
		                blue = p;
		                break;
		            
		            case 2:
		                red = p;
		                green = value;
		                blue = q;
		                break;
		            
		            case 3:
		                red = p;
		                green = temp2;
		                blue = value;
		                break;

		            case 4:
		                red = q;
		                green = p;
		                blue = value;
		                break;

		            case 5:
		                red = value;
		                green = p;
		                blue = temp2;
		                break;
		        }
		    }
		}

		public static void HSLToRGB(float hue, float saturation, float luminance, out float red, out float green, out float blue)
		{
			hue = ValueMap.MapWrap(hue, 0, 1, 0, 1);

			red = luminance;
			green = luminance;
			blue = luminance;

			// q is the brightest channel and p = 2L - q the darkest; q of 0 or below leaves every
			// channel at luminance.
			float q = luminance <= 0.5F ? (luminance * (1 + saturation)) : (luminance + saturation - (luminance * saturation));

			if (q > 0)
			{
				float p = luminance + luminance - q;
				float qp = (q - p) / q;

				// For hue ≈ 0.083, s 1 and L 0.5: q 1, p 0, i 0, f 0.5, t 0.5, giving (1, 0.5, 0),
				// which matches the RGBToHSL example.
				hue *= 6.0F;

				int i = (int)hue;
				float f = hue - i;
				float tqp = q * qp * f;
				float t = p + tqp;
				float tm = q - tqp;
				
				switch (i)
				{
					case 0: 
						red = q; 
						green = t;
						blue = p; 
						break;

					case 1:
						red = tm; 
						green = q;
						blue = p; 
						break;

					case 2:
						red = p;
						green = q;
						blue = t;
						break;

					case 3:
						red = p;
						green = tm;
						blue = q;

						break;

					case 4:
						red = t;
						green = p;
						blue = q;
						break;

					case 5:
						red = q;
						green = p;
						blue = tm;
						break;
				}
			}
		}


		public static Color4 HSLToRGB(float h, float s, float l, float a = 1.0f)
		{
			Color4 c = new Color4();
			c.Alpha = a;
			HSLToRGB(h, s, l, out c.Red, out c.Green, out c.Blue);
			return c;
		}


		public static Color4 HSVToRGB(float h, float s, float v, float a = 1.0f)
		{
			Color4 c = new Color4();
			c.Alpha = a;
			HSVToRGB(h, s, v, out c.Red, out c.Green, out c.Blue);
			return c;
		}


		/// <summary>
		/// The bool result is discarded, so grey input yields hue and saturation 0 in Red and
		/// Green.
		/// </summary>
		public static Color4 RGBToHSV(Color4 c)
		{
			Color4 r = new Color4();
			r.Alpha = c.Alpha;
			RGBToHSV(c.Red, c.Green, c.Blue, out r.Red, out r.Green, out r.Blue);
			return r;
		}

		
		public static Color4 HSVToRGB(Color4 c)
		{
			Color4 r = new Color4();
			r.Alpha = c.Alpha;
			HSVToRGB(c.Red, c.Green, c.Blue, out r.Red, out r.Green, out r.Blue);
			return r;
		}

	
		public static bool TryParseHTMLCode(string code, out Color4 result)
		{
			try
			{
				// All '#' characters are removed. Six digits are read as opaque RGB, and any other
				// length is read as RGBA pairs, where missing digits make Substring throw and
				// extra digits are ignored.
				code = code.Replace("#", "");

				if (code.Length == 6)
					result = (Color4)new Color(
						int.Parse(code.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(code.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(code.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
						255);
				else result = (Color4)new Color(
						int.Parse(code.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(code.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(code.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
						int.Parse(code.Substring(6, 2), System.Globalization.NumberStyles.HexNumber));

				return true;
			}
			catch
			{
				result = Color4.Black;
				return false;
			}
		}
    }
}
