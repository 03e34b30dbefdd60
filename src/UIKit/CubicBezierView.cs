/*
 * Draws a cubic Bézier curve inside the control's bounds, with handles on its four points and a
 * line from each end point to its neighbouring control point. Update stores the curve in
 * normalized units, and UpdateView converts them to pixel positions and drops the cached Direct2D
 * geometry. OnDraw rebuilds that geometry lazily from those positions, and also when the
 * renderer's factory has changed.
 */
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.UIKit.D2D;

namespace SeldaVik.UIKit
{
    public class CubicBezierView : SingleControlBase
    {
        float start;
        Vector2 control1;
        Vector2 control2;
        float end;
        public bool DrawLine { get; set; }
        public float HandleRadius { get; set; }
        Vector2 startCursor;
        Vector2 controlCursor1;
        Vector2 controlCursor2;
        Vector2 endCursor;

        /// <summary>
        /// start and end are heights, as fractions of the bounds height, at the left and right
        /// edges. Control points are fractions too, with X measured from the right edge.
        /// </summary>
        public void Update(float start, Vector2 ctrl1, Vector2 ctrl2, float end)
        {
            this.start = start;
            this.control1 = ctrl1;
            this.control2 = ctrl2;
            this.end = end;
            UpdateView();
        }

        public CubicBezierView(string name,int x,int y)
        {
            Name = name;
            this.SetBounds(x, y, 100, 100);
            HandleRadius = 4f;
            UpdateView();
        }


        protected override void OnBoundsChanged()
        {
            UpdateView();
        }

        PathGeometry pg;
        GeometrySink gs;


        private void UpdateView()
        {
            var b = this.Bounds;
            startCursor.X = b.Left;
            startCursor.Y = b.Bottom - start * b.Height;
            // Control X is an offset from the right edge, so negative values move the point left.
            // Example: bounds 0,0,100,100 with control1 (-0.7, 0.5) give (30, 50), and start 0.2
            // gives (0, 80), because Y grows downward.
            controlCursor1.X = b.Right + control1.X * b.Width;
            controlCursor1.Y = b.Bottom - control1.Y * b.Height;
            controlCursor2.X = b.Right + control2.X * b.Width;
            controlCursor2.Y = b.Bottom - control2.Y * b.Height;
            endCursor.X = b.Right;
            endCursor.Y = b.Bottom - end * b.Height;

            // The cached geometry was built from the old positions, so it is released here and
            // recreated on the next draw.
            if (pg != null)
            {
                pg.Dispose();
                pg = null;
            }
            if(gs != null)
            {
                gs.Dispose();
                gs = null;
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds, eCustomBrush.WidgetBackground);
            renderer.DrawRectangle(Bounds, eCustomBrush.WidgetBorder);

            // The renderer must be a FlareD2DRenderer, or this cast throws.
            var r = ((FlareD2DRenderer)renderer);

            if(pg != null)
                if(pg.Factory.NativePointer != r.Target.Factory.NativePointer)
                {
                    if(pg != null)
                    {
                        pg.Dispose();
                        pg = null;
                    }
                    if(gs != null)
                    {
                        gs.Dispose();
                        gs = null;
                    }
                }




            

            if (pg == null)
            {
                pg = new PathGeometry(r.Target.Factory);
                // Builds one hollow, open figure: a single Bézier segment from the start point
                // through both control points to the end point. The sink is closed before the
                // geometry is drawn.
                gs = pg.Open();

                gs.BeginFigure(startCursor, FigureBegin.Hollow);

                   BezierSegment bs = new BezierSegment();
                bs.Point1 = controlCursor1;
                bs.Point2 = controlCursor2;
                bs.Point3 = endCursor;

                gs.AddBezier(bs);
                gs.EndFigure(FigureEnd.Open);


                gs.Close();
            }
            r.DrawGeometry(pg, eCustomBrush.WidgetLine,1);

            var e = new Ellipse();
            e.Point = startCursor;
            e.RadiusX = HandleRadius;
            e.RadiusY = HandleRadius;
            r.FillEllipse(e, eCustomBrush.WidgetForeground);

            e.Point = controlCursor1;
            r.FillEllipse(e, eCustomBrush.WidgetControlPoint);

            e.Point = controlCursor2;
            r.FillEllipse(e, eCustomBrush.WidgetControlPoint);

            e.Point = endCursor;
            r.FillEllipse(e, eCustomBrush.WidgetForeground);


            renderer.DrawLine(startCursor, controlCursor1, eCustomBrush.WidgetLine);
            renderer.DrawLine(controlCursor2, endCursor, eCustomBrush.WidgetLine);
        }
    }
}
