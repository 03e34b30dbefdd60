/*
 * Plots a list of 2D points as filled circles inside the control's bounds minus the padding, with
 * optional axis lines through zero on each axis. When Normalize is set, the value range is the
 * data's minimum and maximum on each axis; otherwise it is MinValue and MaxValue. The horizontal
 * axis position is measured up from the bottom edge. Dots are placed with
 * ValueMap.MapRectangleInvertY. With no data only the axes are drawn, using the fixed range.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DirectWrite;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
    public class Scatter : SingleControlBase
    {
        /// <summary>
        /// This is never null: it starts as an empty array, and the Data setter rejects null.
        /// </summary>
        private IReadOnlyList<Vector2> currentData;

        public RectangleF Padding;
        
        public bool DrawBackGround;
        
        public bool Normalize;
        
        /// <summary>
        /// The defaults run from -1 to 1 on both axes. With MaxValue defaulting to 1, zero maps to
        /// the middle of the drawing area on each axis.
        /// </summary>
        public Vector2 MinValue;
        
        public Vector2 MaxValue;

        public bool DrawAxis;
        public float AxisWidth;
        public Color4 AxisColor;

        public bool DrawDots;
        public Color4 DotColor;
        public float DotWidth;
        
        public IReadOnlyList<Vector2> Data
        {
            get => currentData;
            set => currentData = value ?? throw new ArgumentNullException(nameof(Data));
        }
        
        public Scatter()
        {
            currentData = new Vector2[0];
            Padding = RectangleF.Empty;
            MinValue = new Vector2(-1.0f);
            MaxValue = new Vector2(1.0f);
            DrawAxis = true;
            AxisWidth = 1.0f;
            AxisColor = Color4.White;
            DrawDots = true;
            DotColor = (Color4)Color.Orange;
            DotWidth = 3.0f;

            this.Resize(120, 60);
        }
        
        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            var rect = Bounds;
            
            if (DrawBackGround)
            {
                renderer.FillRectangle(rect, eCustomBrush.WidgetBackground);
                renderer.DrawRectangle(rect, eCustomBrush.WidgetBorder);
            }

            var drawingRect = rect;
            // Padding's Top, Left, Right and Bottom values act as insets from the matching edges
            // of the bounds.
            drawingRect.Top += Padding.Top;
            drawingRect.Left += Padding.Left;
            drawingRect.Right -= Padding.Right;
            drawingRect.Bottom -= Padding.Bottom;
            
            if (currentData.Count > 0)
            {
                // Calculate normalized values
                var minValue = new Vector2(float.MaxValue);
                var maxValue = new Vector2(float.MinValue);

                if (Normalize)
                {
                    for (var i = 0; i < currentData.Count; ++i)
                    {
                        // Vector2.Min and Vector2.Max work per component, so the X and Y limits
                        // can come from different points.
                        minValue = Vector2.Min(currentData[i], minValue);
                        maxValue = Vector2.Max(currentData[i], maxValue);
                    }
                }
                else
                {
                    minValue = MinValue;
                    maxValue = MaxValue;
                }

                // Draw axis
                if (DrawAxis)
                {
                    // Axis positions are mapped into drawingRect with Y flipped, like the dots.
                    var axisX = drawingRect.Left + ValueMap.MapClamp(0, minValue.X, maxValue.X, 0, drawingRect.Width);
                    // Zero is mapped across the area's width and height. With the defaults -1 to 1
                    // and a 120 by 60 area, axisX is Left + 60 and axisY is Bottom - 30.
                    var axisY = drawingRect.Bottom - ValueMap.MapClamp(0, minValue.Y, maxValue.Y, 0, drawingRect.Height);
                    // The horizontal axis spans the full width at axisY, and the vertical axis
                    // spans the full height at axisX.
                    renderer.DrawLine(new Vector2(drawingRect.Left, axisY), new Vector2(drawingRect.Right, axisY), AxisColor, AxisWidth);
                    renderer.DrawLine(new Vector2(axisX, drawingRect.Top), new Vector2(axisX, drawingRect.Bottom), AxisColor, AxisWidth);
                }

                // The value range expressed as a rectangle: its origin is the minimum corner, and
                // its size is the span on each axis. It is passed with drawingRect to place each
                // point.
                var valueRect = new RectangleF(minValue.X, minValue.Y, maxValue.X - minValue.X, maxValue.Y - minValue.Y);
                
                // Draw keys
                var ellipse = new Ellipse
                              {
                                  Point = Vector2.Zero,
                                  RadiusX = DotWidth,
                                  RadiusY = DotWidth
                              };
                
                
                if (DrawDots)
                {
                    for (var i = 0; i < currentData.Count; ++i)
                    {
                        // A single ellipse is reused with only its centre changed, so each dot is
                        // 2 × DotWidth across.
                        ellipse.Point = ValueMap.MapRectangleInvertY(currentData[i], ref valueRect, ref drawingRect);
                        renderer.FillEllipse(ellipse, DotColor);
                    }
                }
            }
            else
            {
                // Draw axis
                if (DrawAxis)
                {
                    // There is no data to normalize here, so the fixed range is used even when
                    // Normalize is set.
                    var minValue = MinValue;
                    var maxValue = MaxValue;
                    
                    var axisX = drawingRect.Left + ValueMap.MapClamp(0, minValue.X, maxValue.X, 0, drawingRect.Width);
                    var axisY = drawingRect.Bottom - ValueMap.MapClamp(0, minValue.Y, maxValue.Y, 0, drawingRect.Height);
                    renderer.DrawLine(new Vector2(drawingRect.Left, axisY), new Vector2(drawingRect.Right, axisY), AxisColor, AxisWidth);
                    renderer.DrawLine(new Vector2(axisX, drawingRect.Top), new Vector2(axisX, drawingRect.Bottom), AxisColor, AxisWidth);
                }
            }
        }
    }
}
