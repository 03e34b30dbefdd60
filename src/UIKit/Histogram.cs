/*
 * Draws a bar chart of a float list inside the bounds minus Padding, with one equal-width slot per
 * value and bars rising from the bottom edge. Bar heights are mapped from a value range. That
 * range is the data's own minimum and maximum when Normalize is set, and MinValue and MaxValue
 * otherwise. Each bar is filled with the colour colorSelector returns for its value. An optional
 * horizontal reference line is drawn at ReferenceValueFunc(Data), mapped in the same range.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.UIKit
{
    public class Histogram : SingleControlBase
    {
        IReadOnlyList<float> currentData;
        /// <summary>
        /// Used as four insets rather than a rectangle: Left, Top, Right and Bottom are each moved
        /// inward by the matching field.
        /// </summary>
        public RectangleF Padding;
        public bool DrawBackGround;
        public bool Reverse;
        public bool Normalize;
        public float MinValue;
        public float MaxValue;
        
        /// <summary>
        /// Bar width as a fraction of its slot. At 1 the bars touch; smaller values leave gaps.
        /// </summary>
        public float BarScale;

        public bool DrawReference;
        public Color4 ReferenceColor;
        public float ReferenceLineWith;
        public Func<IReadOnlyList<float>, float> ReferenceValueFunc;


        public Func<float, Color4> colorSelector;
        public IReadOnlyList<float> Data
        {

            get { return currentData; }
            set
            {
                // Null is rejected, so OnDraw can read Count without a check.
                if (value == null)
                    throw new ArgumentNullException("Data");
                currentData = value;
            }
        }

        public Histogram()
        {
            currentData = new float[0];
            Padding = RectangleF.Empty;
            MaxValue = 1;
            BarScale = 1.0f;

            DrawReference = true;
            ReferenceColor = Color.Gray;
            ReferenceLineWith = 1.0f;
            ReferenceValueFunc = (data) => 0.5f;

            colorSelector = (f) => Color4.White;
            this.Resize(120, 60);
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            var bounds = this.Bounds;
            
            if (DrawBackGround)
            {
                renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
                renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder);
            }

            var b = bounds;
            b.Top += Padding.Top;
            b.Left += Padding.Left;
            b.Right -= Padding.Right;
            b.Bottom -= Padding.Bottom;

            if (currentData.Count > 0)
            {
                // Example: a padded width of 120 with 4 values gives 30-pixel slots starting at
                // b.Left, b.Left + 30, and so on.
                var stepX = b.Width / currentData.Count;
                var x = b.Left;
                var stepH = b.Height;

                float min = float.MaxValue;
                float max = float.MinValue;

                if(Normalize)
                    for(int i=0;i < currentData.Count;min = currentData[i] < min ? currentData[i] : min, max = currentData[i] > max ? currentData[i] : max, i++);
                else
                {
                    min = MinValue;
                    max = MaxValue;
                }
                    


                // Reverse only changes the order: the last value is drawn in the leftmost slot.
                if(Reverse)
                    for(int i = currentData.Count - 1; i >=0 ; --i)
                    {
                        // The mapped height v places the bar from b.Top + b.Height - v down to the
                        // padded bottom edge.
                        var v = ValueMap.MapClamp(currentData[i], min, max, 0, b.Height);
                        var rect = new RectangleF(x, b.Top + b.Height - v, stepX * BarScale, v);
                        renderer.FillRectangle(rect, colorSelector(currentData[i]));

                        x += stepX;
                    }
                else
                    for(int i = 0; i < currentData.Count; ++i)
                    {
                        var v = ValueMap.MapClamp(currentData[i], min, max, 0, b.Height);
                        var rect = new RectangleF(x, b.Top + b.Height - v, stepX * BarScale, v);
                        renderer.FillRectangle(rect, colorSelector(currentData[i]));

                        x += stepX;
                    }
                
                // This is only reached with at least one value, so an empty list draws no
                // reference line.
                if(DrawReference)
                {
                    // Output range is reversed (Height to 0), so larger values sit higher; the
                    // result is offset by b.Top to line up with the bars.
                    var y = b.Top + ValueMap.MapClamp(ReferenceValueFunc(Data), min, max, b.Height, 0);

                    renderer.DrawLine(new Vector2(b.Left, y), new Vector2(b.Right, y), ReferenceColor, ReferenceLineWith);
                }
            }
        }
    }
}
