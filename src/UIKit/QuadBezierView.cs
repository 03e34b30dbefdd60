/*
 * Draws a quadratic Bezier curve inside the control's bounds, with a round handle on its start,
 * control and end points. Update stores the start and end heights and the control point in units
 * of the bounds. UpdateView turns these into pixel positions and drops the cached Direct2D path,
 * so OnDraw builds it again on the next draw. OnDraw casts the renderer to FlareD2DRenderer to use
 * its target's factory and DrawGeometry. It also drops the cache when that factory differs from
 * the one that created the path.
 */
using SharpDX;
using SeldaVik.Core.Input;
using SeldaVik.UIKit.D2D;
using SharpDX.Mathematics.Interop;
using SeldaVik.Hud.Base;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class QuadBezierView : SingleControlBase
    {
        float start;
        Vector2 control;
        float end;

        Vector2 startCursor;
        Vector2 controlCursor;
        Vector2 endCursor;

        SharpDX.Direct2D1.PathGeometry pg;
        SharpDX.Direct2D1.GeometrySink geometrySink;

        public bool DrawLine { get; set; }

        public float HandleRadius { get; set; }

        public void  Update(float start, Vector2 ctrl, float end)
        {
            this.start = start;
            this.control = ctrl;
            this.end = end;

            UpdateView();
        }

        protected override void OnBoundsChanged()
        {
            UpdateView();
        }

        public QuadBezierView(string name, int x, int y)
        {
            this.Name = name;
            this.SetBounds(x, y, 100, 100);

            // Until Update is called, start, end and control are zero, so the handles sit on the
            // bottom corners.
            this.HandleRadius = 4;
            UpdateView();
        }

        private void UpdateView()
        {

            // Start sits on the left edge and end on the right, with heights counted up from the
            // bottom: start 0.5 in bounds 100 high puts the handle 50 units above the bottom.
            this.startCursor.X = this.Bounds.Left;
            this.startCursor.Y = this.Bounds.Bottom - this.start * Bounds.Height;

            // Control X counts from the right edge: with Left 0 and width 100, a control.X of -0.5
            // gives x 50.
            this.controlCursor.X = this.Bounds.Right + this.control.X * Bounds.Width;
            this.controlCursor.Y = this.Bounds.Bottom - this.control.Y * Bounds.Height;

            this.endCursor.X = this.Bounds.Right;
            this.endCursor.Y = this.Bounds.Bottom - this.end * Bounds.Height;

            if (this.pg != null)
            {
                this.pg.Dispose();
                pg = null;
            }
            if (this.geometrySink != null)
            {
                this.geometrySink.Dispose();
                this.geometrySink = null;
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            renderer.FillRectangle(Bounds, eCustomBrush.WidgetBackground);
            renderer.DrawRectangle(Bounds, eCustomBrush.WidgetBorder);

            var d2dRenderer = renderer as FlareD2DRenderer;

            // Ce pas oublier de tuer le buffer si on change de target
            if (this.pg != null && pg.Factory.NativePointer != d2dRenderer.Target.Factory.NativePointer)
            {
                if (this.pg != null)
                {
                    this.pg.Dispose();
                    pg = null;
                }
                if (this.geometrySink != null)
                {
                    this.geometrySink.Dispose();
                    this.geometrySink = null;
                }
            }

            var startEllipse = new SharpDX.Direct2D1.Ellipse() { Point = this.startCursor, RadiusX = HandleRadius, RadiusY = HandleRadius };
            var controlEllipse = new SharpDX.Direct2D1.Ellipse() { Point = this.controlCursor, RadiusX = HandleRadius, RadiusY = HandleRadius };
            var endEllipse = new SharpDX.Direct2D1.Ellipse() { Point = this.endCursor, RadiusX = HandleRadius, RadiusY = HandleRadius };

            // Handles are drawn before the curve, so the curve line lies on top of them.
            renderer.FillEllipse(startEllipse, eCustomBrush.WidgetForeground);
            renderer.FillEllipse(controlEllipse, eCustomBrush.WidgetControlPoint);
            renderer.FillEllipse(endEllipse, eCustomBrush.WidgetForeground);

            // The path is built once per cache, and its sink is closed before DrawGeometry uses
            // it, as Direct2D requires.
            if (pg == null)
            {
                pg = new SharpDX.Direct2D1.PathGeometry(d2dRenderer.Target.Factory);
                this.geometrySink = pg.Open();

                this.geometrySink.BeginFigure(startCursor, SharpDX.Direct2D1.FigureBegin.Hollow);
                this.geometrySink.AddQuadraticBezier(new SharpDX.Direct2D1.QuadraticBezierSegment() { Point1 = this.controlCursor, Point2 = this.endCursor });
                this.geometrySink.EndFigure(SharpDX.Direct2D1.FigureEnd.Open);
                this.geometrySink.Close();
            }

            d2dRenderer.DrawGeometry(this.pg, eCustomBrush.WidgetLine, 1);
        }
    }
}
