/*
 * Keeps a 2D pan offset and a zoom for a view of a given size and turns them into two 3×2
 * matrices. RenderTransform scales by zoom and shifts by pan, and Transform is its inverse.
 * Setting ControlSize, ZoomValue or a changed PanningValue rebuilds both matrices at once, while
 * ZoomFactor only sets the step Zoom uses. Pan, Zoom, Reset, Set and SetAnchor all go through
 * those setters.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class ZoomPanControl
    {
        Vector2 controlsize;
        Vector2 pan;
        float zoom, zoomfactor;
        Matrix3x2 transform, rendertransform;
        /// <summary>
        /// Both matrices start as identity and stay so until a setter triggers a rebuild;
        /// controlsize starts at zero.
        /// </summary>
        public ZoomPanControl()
        {
            this.pan = Vector2.Zero;
            this.zoom = 1.0f;
            this.zoomfactor = 0.2f;
            this.transform = Matrix3x2.Identity;
            this.rendertransform = Matrix3x2.Identity;
        }

        public Vector2 ControlSize
        {
            get { return controlsize; }
            set 
            {
                controlsize = value;
                UpdateTransforms();
            }
        }

        public Vector2 PanningValue
        {
            get
            {
                return pan;
            }

            set
            {
                if (pan != value)
                {
                    pan = value;
                    UpdateTransforms();
                }
            }
        }

        public float ZoomValue
        {
            get
            {
                return zoom;
            }

            set
            {
                zoom = value;
                UpdateTransforms();
            }
        }

        public float ZoomFactor
        {
            get
            {
                return zoomfactor;
            }

            set
            {
                zoomfactor = value;
            }
        }

        public void Reset()
        {
            this.ZoomValue = 1.0f;
            this.PanningValue = Vector2.Zero;
        }

        public Matrix3x2 Transform
        {
            get
            {
                return transform;
            }
        }

        public Matrix3x2 RenderTransform
        {
            get
            {
                return rendertransform;
            }
        }

        public void Pan(float dx, float dy, bool scaled = false)
        {
            if (scaled)
            {
                // Dividing by zoom makes a step count in unzoomed units: at zoom 2, dx 10 moves
                // the pan by 5.
                var factor = 1f / this.ZoomValue;
                dx = dx * factor;
                dy = dy * factor;
            }
            this.PanningValue += new Vector2(dx, dy);
        }

        public void Zoom(int delta)
        {
            // Only the sign of delta counts: each step changes zoom by exactly zoomfactor, and
            // a step that would take zoom to about zero or below is ignored.
            var next = this.ZoomValue + zoomfactor * Math.Sign(delta);
            // With zoomfactor 0.2 the floor is 0.1, so from zoom 0.2 a negative delta would give 0
            // and zoom stays 0.2.
            if (next >= Math.Abs(zoomfactor) * 0.5f)
            {
                this.ZoomValue = next;
            }
        }

        public void Set(Vector2 pan, float zoom)
        {
            this.PanningValue = pan;
            this.ZoomValue = zoom;
        }

        public void SetAnchor(Vector2 point, float zoom)
        {
            // Pan becomes the point's offset from the view centre. Size (200, 100) and point (150,
            // 50) give pan (50, 0), so the next rebuild scales about that point.
            var vec = GetAnchorLocation(point);

            this.PanningValue = vec;
            this.ZoomValue = zoom;
        }

        public Vector2 GetAnchorLocation(Vector2 point)
        {
            var center = new Vector2(0.5f * this.controlsize.X, 0.5f * this.controlsize.Y);
            center.X = point.X - center.X;
            center.Y = point.Y - center.Y;
            return center;
        }

        public Vector2 TransformPoint(Vector2 v)
        {
            return Matrix3x2.TransformPoint(transform, v);
        }

        public Vector2 PointOnRenderTransform(Vector2 v)
        {
            return Matrix3x2.TransformPoint(rendertransform, v);
        }

        private void UpdateTransforms()
        {
            var center = new Vector2(0.5f * this.controlsize.X, 0.5f * this.controlsize.Y);
            center += pan;
            // Scales by zoom about centre + pan, then shifts by −pan. With size (200, 100), pan 0
            // and zoom 2, point (150, 50) maps to (200, 50), and Transform maps it back.
            rendertransform = Matrix3x2.Scaling(zoom, zoom, center) * Matrix3x2.Translation(-pan);
            transform = Matrix3x2.Invert(rendertransform);
        }
    }
}
