/*
 * Draws a bar whose filled part shows the fraction returned by the Value callback. The fill grows
 * rightward from the inner left edge when horizontal, or upward from the inner bottom when
 * vertical. The callback runs on every draw, so it must be assigned before the first one. Its
 * result is clamped to 0..1 for the fill, but the text shown under ShowValue uses the unclamped
 * value. A non-zero SliderWidth adds a thumb band centered on the fill edge.
 */
using System;
using SharpDX;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.Hud.Base;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ProgressBar : SingleControlBase
    {
        private RectangleF paddingRect = RectangleF.Empty; 
        private Orientation orientation = Orientation.Horizontal;

        /// <summary>
        /// Bounds shrunk on each side by the matching edge of paddingRect.
        /// </summary>
        public RectangleF InnerBounds
        {
            get  {
                var ib = Bounds;
                ib.Left += paddingRect.Left;
                ib.Top += paddingRect.Top;
                ib.Bottom -= paddingRect.Bottom;
                ib.Right -= paddingRect.Right;
                return ib;
            }
        }
        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    this.orientation = value;
                    // Switching orientation swaps width and height, so a 200 by 20 bar becomes 20
                    // by 200.
                    this.Resize(Bounds.Height, Bounds.Width);
                }
            }
        }

        public Func<float> Value;

        public bool ShowValue = false;

        public int DigitCount = 4;

        public float SliderWidth = 0;

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            var rect = this.Bounds;
            var innerRect = this.InnerBounds;
            var valueRect = innerRect;
            float bw = renderer.CurrentStyle.BorderWidth;

            var value = Value();
            var val = MathUtil.Clamp(value, 0, 1);

            if (Orientation == Orientation.Horizontal)
            {
                // The fill length uses the outer width: with width 200 and value 0.25 it ends 50
                // units right of the inner left edge, and 1.7 clamps to 1.
                valueRect.Right = valueRect.Left + val * rect.Width;
            }
            else
            {
                valueRect.Top = valueRect.Bottom - val * rect.Height;
            }

            // Later calls paint over earlier ones: background, fill, inner then outer border, then
            // thumb and text.
            renderer.FillRectangle(rect, eCustomBrush.WidgetBackground);
            renderer.FillRectangle(valueRect, eCustomBrush.WidgetForeground);
            renderer.DrawRectangle(innerRect, eCustomBrush.WidgetBorder, bw);
            renderer.DrawRectangle(rect, eCustomBrush.WidgetBorder, bw);

            // With DigitCount 4, a value of 0.123456 is shown as 0.1235.
            float v = Convert.ToSingle(Math.Round(value, DigitCount));

            if (SliderWidth != 0)
            {
                
                // SliderWidth 10 gives a band 5 units either side of the fill edge, inset by the
                // border width across the bar.
                float externalHalfWidth = SliderWidth * 0.5f;
                if (this.Orientation == Orientation.Horizontal)
                {
                    RectangleF rr = RectangleF.Empty;
                    rr.Top = valueRect.Top + bw;
                    rr.Bottom = valueRect.Bottom - bw;

                    rr.Left = valueRect.Right - externalHalfWidth;
                    rr.Right = valueRect.Right + externalHalfWidth;

                    renderer.FillRectangle(rr, eCustomBrush.WidgetControlPoint);
                }
                else
                {
                    RectangleF rr = RectangleF.Empty;
                    rr.Top = valueRect.Top - externalHalfWidth;
                    rr.Bottom = valueRect.Top + externalHalfWidth;

                    rr.Left = valueRect.Left + bw;
                    rr.Right = valueRect.Right - bw;

                    renderer.FillRectangle(rr, eCustomBrush.WidgetControlPoint);                    
                }
            }
            if (ShowValue && Orientation == Orientation.Horizontal)
            {
                renderer.DrawText(v.ToString(), rect, Alignment.MiddleCenter, eCustomBrush.WidgetText);
            }
        }
    }
}
