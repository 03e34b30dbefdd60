/*
 * Plots a list of floats as evenly spaced points inside the control's bounds minus the padding.
 * The points can be joined by line segments, marked with filled circles, and crossed by a
 * horizontal reference line. Each value is passed to ValueMap.MapClamp with the bottom edge given
 * as the target for the minimum and the top edge as the target for the maximum. The range comes
 * either from the data itself or from MinValue and MaxValue. Reverse draws the samples from last
 * to first, going left to right. The public fields are read afresh on each draw.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.UIKit
{
    public class LineChart : SingleControlBase
    {
        /// <summary>
        /// This is never null: it starts as an empty array, and the Data setter rejects null.
        /// </summary>
        private IReadOnlyList<float> currentData;

        /// <summary>
        /// Only its Top, Left, Right and Bottom values are used, each subtracted as an inset from
        /// the matching edge of the bounds.
        /// </summary>
        public RectangleF Padding;

        public bool DrawBackGround;

        public bool Reverse;

        public bool Normalize;

        /// <summary>
        /// These are used only when Normalize is false. Their defaults are 0 and 1.
        /// </summary>
        public float MinValue;

        public float MaxValue;

        public bool DrawLine;
        
        public float LineWidth;

        public Color4 LineColor;

        public bool DrawKeys;
        
        public Color4 KeyColor;
        
        public float KeyWidth;

        public bool DrawReference;
        
        public Color4 ReferenceColor;
        
        public float ReferenceLineWith;

        /// <summary>
        /// Receives the current data and returns the value at which the reference line is drawn.
        /// The default ignores the data and returns 0.5, which lies halfway between the default
        /// MinValue 0 and MaxValue 1.
        /// </summary>
        public Func<IReadOnlyList<float>, float> ReferenceValueFunc;
        
        public IReadOnlyList<float> Data
        {
            get => currentData;
            set => currentData = value ?? throw new ArgumentNullException(nameof(Data));
        }
        
        public LineChart()
        {
            currentData = new float[0];
            Padding = RectangleF.Empty;
            MaxValue = 1.0f;
            DrawLine = true;
            LineWidth = 1.0f;
            LineColor = Color4.White;
            DrawKeys = true;
            KeyColor = (Color4)Color.Orange;
            KeyWidth = 3.0f;
            DrawReference = true;
            ReferenceColor = (Color4)Color.Gray;
            ReferenceLineWith = 1.0f;
            ReferenceValueFunc = data => 0.5f;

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
            drawingRect.Top += Padding.Top;
            drawingRect.Left += Padding.Left;
            drawingRect.Right -= Padding.Right;
            drawingRect.Bottom -= Padding.Bottom;
            
            // With no data nothing but the optional background is drawn, which also avoids
            // dividing by a zero count below.
            if (currentData.Count > 0)
            {
                // Each sample gets an equal slice of the width, and each point sits at the left of
                // its slice. For example, a width of 120 with 4 samples gives 30, so points land
                // at Left, +30, +60 and +90, and the last point does not reach Right.
                var sampleWidth = drawingRect.Width / currentData.Count;

                var positionX = drawingRect.Left;
                
                // Calculate normalized values
                var minValue = float.MaxValue;
                var maxValue = float.MinValue;

                // With Normalize the range is the data's own minimum and maximum, found in one
                // pass. Otherwise the fixed fields replace the initial extremes.
                if (Normalize)
                {
                    for (var i = 0; i < currentData.Count; ++i)
                    {
                        minValue = (currentData[i] < minValue) ? currentData[i] : minValue;
                        maxValue = (currentData[i] > maxValue) ? currentData[i] : maxValue;
                    }
                }
                else
                {
                    minValue = MinValue;
                    maxValue = MaxValue;
                }

                // Draw refrence 
                if (DrawReference)
                {
                    // The reference line maps between Bottom and Top, like the samples.
                    var ry = ValueMap.MapClamp(ReferenceValueFunc(Data), minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);
                    // The reference line is drawn before the data, so lines and keys paint over
                    // it.
                    renderer.DrawLine(new Vector2(drawingRect.Left, ry), new Vector2(drawingRect.Right, ry), ReferenceColor, ReferenceLineWith);
                }
                
                // Draw keys
                var ellipse = new Ellipse
                              {
                                  Point = Vector2.Zero,
                                  RadiusX = KeyWidth,
                                  RadiusY = KeyWidth
                              };

                
                
                // In reverse mode the last sample is drawn at the left edge and the first sample
                // furthest right.
                if (Reverse)
                {
                    if (DrawLine)
                    {
                        var start = Vector2.Zero;
                        start.X = drawingRect.Left;
                        start.Y = ValueMap.MapClamp(currentData[currentData.Count - 1], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);
                        // One segment is drawn per pair of neighbouring samples. So n samples give
                        // n - 1 segments, and a single sample draws no line.
                        for (var i = currentData.Count - 2; i >= 0; i--)
                        {
                            // Each segment starts where the previous one ended, and each Y value
                            // is mapped only once.
                            var end = start;
                            end.X += sampleWidth;
                            end.Y = ValueMap.MapClamp(currentData[i], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);
                            renderer.DrawLine(start, end, LineColor, LineWidth);
                            start = end;
                        }
                    }

                    // Draw dots
                    if (DrawKeys)
                    {
                        // Key drawing starts again at the left edge, independently of the line
                        // pass.
                        positionX = drawingRect.Left;
                        
                        for (var i = currentData.Count - 1; i >= 0; i--)
                        {
                            var ty = ValueMap.MapClamp(currentData[i], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);

                            // One ellipse is reused, and only its centre moves for each key. Its
                            // radii are KeyWidth, so each key is 2 × KeyWidth across.
                            ellipse.Point.X = positionX;
                            ellipse.Point.Y = ty;
                            
                            renderer.FillEllipse(ellipse, KeyColor);

                            positionX += sampleWidth;
                        }
                    }
                }
                else
                {
                    if (DrawLine)
                    {
                        var start = Vector2.Zero;
                        start.X = drawingRect.Left;
                        // This is the same walk as the reverse branch, but the first sample sits
                        // at the left edge.
                        start.Y = ValueMap.MapClamp(currentData[0], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);
                        for (var i = 1; i < currentData.Count; i++)
                        {
                            var end = start;
                            end.X += sampleWidth;
                            end.Y = ValueMap.MapClamp(currentData[i], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);
                            renderer.DrawLine(start, end, LineColor, LineWidth);
                            start = end;
                        }
                    }
                    
                    // Draw dots
                    if (DrawKeys)
                    {
                        positionX = drawingRect.Left;

                        // The keys use the same X steps as the line, so each circle is centred on
                        // a line vertex.
                        for (var i = 0; i < currentData.Count; i++)
                        {
                            var ty = ValueMap.MapClamp(currentData[i], minValue, maxValue, drawingRect.Top + drawingRect.Height, drawingRect.Top);

                            ellipse.Point.X = positionX;
                            ellipse.Point.Y = ty;
                            
                            renderer.FillEllipse(ellipse, KeyColor);

                            positionX += sampleWidth;
                        }
                    }
                }
            }
        }
    }
}
