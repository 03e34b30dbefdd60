/*
 * Groups the colors and widths used to draw widgets and offers two presets: Default, a light grey
 * scheme with black text, and Patch, a dark grey scheme with light grey text. Both share the
 * accent, selection, focus, warning and error colors, 1-unit borders and lines, and a 3-unit
 * focused border.
 */
using System.Runtime.InteropServices;

using SharpDX;

using SeldaVik.Core.Maths;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
	/// <summary>
	/// Color styling data for ui controls 
	/// </summary>
	
	[ComVisible(false)]
	public class WidgetRenderStyle
	{
		public Color4 Background { get; set; }
		public Color4 BackgroundLight { get; set; }
        public Color4 HoverBackground { get; set; }
        public Color4 Border { get; set; }
		public Color4 Foreground { get; set; }
		public Color4 Line { get; set; }
		public Color4 ControlPoint { get; set; }
		public Color4 Text { get; set; }
		public Color4 InvertedText { get; set; }
		public Color4 SelectionBackGround { get; set; }
		public Color4 FocusBackground { get; set; }
		public Color4 Warning { get; set; }
		public Color4 Error { get; set; }

		/// <summary>
		/// The widths and the focused border color are public fields rather than properties, so
		/// they are set in place on an instance.
		/// </summary>
		public float BorderWidth;
		public float LineWidth;
		public float FocusedBorderWidth;
		public Color4 FocusedBorderColor;
		
		/// <summary>
		/// Each read builds a new instance, so changing the returned style affects no other caller.
		/// </summary>
		public static WidgetRenderStyle Default
		{
			get
			{
				var result = new WidgetRenderStyle();
                // 100 / 100f evaluates to 1, an opaque alpha.
                result.Background = new Color4(0.8f, 0.8f, 0.8f, 100 / 100f);
				result.BackgroundLight = new Color4(0.4f, 0.4f, 0.4f, 100 / 100f);
				result.Border = new Color4(0.3f, 0.3f, 0.3f, 100/100f);
				result.ControlPoint = Color.Purple;
				result.Foreground = Color.Orange;
				result.Line = Color.Black;
				result.Text = Color.Black;
				result.InvertedText = Color.White;
				result.SelectionBackGround = new Color4(0.4f, 0.4f, 0.8f, 100 / 100f);
				result.FocusBackground = new Color4(0.5f, 0.8f, 0.5f, 100 / 100f);
				result.Warning = Color.Yellow;
				result.Error = Color.Red;
                // Hover here is darker than the light Background, while Patch uses a hover lighter
                // than its dark background.
                result.HoverBackground = new Color4(0.4f, 0.4f, 0.4f, 100 / 100f);
				result.BorderWidth = 1;
				result.LineWidth = 1;
                // Bytes 102, 102, 204 divided by 255 give 0.4, 0.4, 0.8, the same shade as
                // SelectionBackGround.
                result.FocusedBorderColor = ((Color4)new Color(102, 102, 204));
				result.FocusedBorderWidth = 3;
				return result;

			}
		}
        public static WidgetRenderStyle Patch
        {
            get
            {
                var result = new WidgetRenderStyle();
                result.Background = new Color4(0.3f, 0.3f, 0.3f, 100 / 100f);
                result.BackgroundLight = new Color4(0.4f, 0.4f, 0.4f, 100 / 100f);
                result.HoverBackground = new Color4(0.6f, 0.6f, 0.6f, 100 / 100f);
                result.Border = Color.Black;
                result.ControlPoint = Color.Purple;
                result.Foreground = Color.Orange;
                result.Line = new Color4(0, 0, 0, 100 / 100f);
                result.Text = new Color4(0.8f, 0.8f, 0.8f, 100 / 100f);
                result.InvertedText = Color.White;
                result.SelectionBackGround = new Color4(0.4f, 0.4f, 0.8f, 100 / 100f);
                result.FocusBackground = new Color4(0.5f, 0.8f, 0.5f, 100 / 100f);
                result.Warning = Color.Yellow;
                result.Error = Color.Red;
                result.BorderWidth = 1;
                result.LineWidth = 1;
                result.FocusedBorderColor = ((Color4)new Color(102, 102, 204));
                result.FocusedBorderWidth = 3;
                return result;

            }
        }
    }
}
