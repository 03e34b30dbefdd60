/*
 * Describes a 2D patch by 16 control points in a 4×4 grid stored row by row (index = row × 4 +
 * column; 0–3 is the top edge, 12–15 the bottom), plus corner texture coordinates ordered
 * top-left, top-right, bottom-left, bottom-right. FromKnots fills the grid from four corner knots.
 * SplitAtX cuts every row curve at one parameter into two new surfaces with matching texture
 * coordinates. The scalar and vector bezierInterp overloads evaluate the cubic curves that
 * coonPatch and bezierInterp2d combine into surface points.
 */
using System;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Maths.Surfaces
{
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class BicubicBezierSurface
    {
        /// <summary>
        /// Both levels default to 16. SplitAtX copies them into each half, and no code here sets
        /// them otherwise.
        /// </summary>
        int subdivisionLevelX = 16;
        public int SubdivisionLevelX { get { return subdivisionLevelX; } }

        int subdivisionLevelY = 16;
        public int SubdivisionLevelY { get { return subdivisionLevelY; } }

        /// <summary>
        /// The property hands out the array itself, so writes through ControlPoints change this
        /// surface; FromKnots fills it that way.
        /// </summary>
        Vector2[] controlPoints = new Vector2[16];
        public Vector2[] ControlPoints { get { return controlPoints; } }

        Vector2[] textureCoordinates = new Vector2[4];
        public Vector2[] TextureCoordinates { get { return textureCoordinates; } }

        /// <summary>
        /// Cubic Bernstein blend of four values: t = 0 gives p1, t = 1 gives p4, and t = 0.5 gives
        /// (p1 + 3·p2 + 3·p3 + p4) / 8. So p2 and p3 pull the curve without lying on it.
        /// </summary>
        static float bezierInterp(float p1, float p2, float p3, float p4, float t)
        {
            return (1.0f - t) * (1.0f - t) * (1.0f - t) * p1 + 
                3.0f * (1.0f - t) * (1.0f - t) * t * p2 + 
                3.0f * (1.0f - t) * t * t * p3 + 
                p4 * t * t * t;

        }

        static Vector2 bezierInterp(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float t)
        {
            Vector2 r;
            r.X = bezierInterp(p1.X, p2.X, p3.X, p4.X, t);
            r.Y = bezierInterp(p1.Y, p2.Y, p3.Y, p4.Y, t);
            return r;
        }

        /// <summary>
        /// First runs the cubic curves a, b, l, j and d, f, h, g at t.Y, and the straight lines c→k
        /// and e→i at t.Y. It then blends those four results as one cubic at t.X, separately for X
        /// and Y.
        /// </summary>
        static Vector2 bezierInterp2d(Vector2 a, Vector2 b, Vector2 c, Vector2 d, 
            Vector2 e, Vector2 f, Vector2 g, Vector2 h, 
            Vector2 i, Vector2 j, Vector2 k, Vector2 l, 
            Vector2 t)
        {
            var i1 = bezierInterp(a.X, b.X, l.X, j.X, t.Y);
            var i2 = bezierInterp(d.X, f.X, h.X, g.X, t.Y);
            var i3 = bezierInterp(a.Y, b.Y, l.Y, j.Y, t.Y);
            var i4 = bezierInterp(d.Y, f.Y, h.Y, g.Y, t.Y);

            var a1 = (k.X - c.X) * t.Y + c.X;
            var a2 = (i.X - e.X) * t.Y + e.X;
            var a3 = (k.Y - c.Y) * t.Y + c.Y;
            var a4 = (i.Y - e.Y) * t.Y + e.Y;

            var x = bezierInterp(i1, a1, a2, i2, t.X);
            var y = bezierInterp(i3, a3, a4, i4, t.X);

            return new Vector2(x, y);
        }

        static float f1(float u) { return 1.0f - u; }
        static float f2(float u) { return u; }

        /// <summary>
        /// The bottom row (12–15) and top row (0–3), each evaluated at s, are mixed by t. The left
        /// column (0, 4, 8, 12) and right column (3, 7, 11, 15), evaluated at 1 − t, are mixed by
        /// s. The bilinear blend of the four corners is then subtracted so corners are not counted
        /// twice. So t = 0 is the bottom edge and t = 1 the top. At s = 0, t = 0 both blends give
        /// point 12, and 12 + 12 − 12 leaves point 12.
        /// </summary>
        static Vector2 coonPatch(BicubicBezierSurface p_desc, float s, float t)
        {
            Vector2 a1, a2, a3, a4, s1;
            s1 = bezierInterp(p_desc.ControlPoints[12], p_desc.ControlPoints[13], p_desc.ControlPoints[14], p_desc.ControlPoints[15], s);
            a1 = bezierInterp(p_desc.ControlPoints[0], p_desc.ControlPoints[1], p_desc.ControlPoints[2], p_desc.ControlPoints[3], s);
            a2 = s1 * f1(t) + a1 * f2(t);

            s1 = bezierInterp(p_desc.ControlPoints[0], p_desc.ControlPoints[4], p_desc.ControlPoints[8], p_desc.ControlPoints[12], 1 - t);
            a3 = bezierInterp(p_desc.ControlPoints[3], p_desc.ControlPoints[7], p_desc.ControlPoints[11], p_desc.ControlPoints[15], 1 - t);
            a4 = (s1 * f1(s)) + a3 * f2(s);

            Vector2 b1 = p_desc.ControlPoints[12] * (f1(s) * f1(t));
            Vector2 b2 = p_desc.ControlPoints[0] * (f1(s) * f2(t));
            Vector2 b3 = p_desc.ControlPoints[15] * (f1(t) * f2(s));
            Vector2 b4 = p_desc.ControlPoints[3] * (f2(t) * f2(s));

            return a2 + a4 - (b1 + b2 + b3 + b4);
        }

        /// <summary>
        /// Returns the corner opposite point controlIndex in the parallelogram spanned by points
        /// handleX and handleY. The line through handleX parallel to handleY − control meets the
        /// line through handleY parallel to handleX − control at handleX + handleY − control. For
        /// control (0,0), handleX (1,0) and handleY (0,1), the lines x = 1 and y = 1 meet at (1,1).
        /// </summary>
        static Vector2 GetHandleIntersection(BicubicBezierSurface desc, int controlIndex, int handleX, int handleY)
        {
            //control points in edge 
            //fromControl1 = left side, control 2 = right side
            var fromControl1 = desc.ControlPoints[handleX];

            //project control/handle to other side
            var fromControl2 = desc.ControlPoints[handleX] + (desc.ControlPoints[handleY] - desc.ControlPoints[controlIndex]);

            //control points in edge 
            //toControl1 = left side, control 2 = right side
            var toControl1 = desc.ControlPoints[handleY];

            //project control/handle to other side
            var toControl2 = desc.ControlPoints[handleY] + (desc.ControlPoints[handleX] - desc.ControlPoints[controlIndex]);

            //Find intersection of control lines
            Vector2 intersection;

            if (MathUtils.IntersectLine(fromControl1, fromControl2, toControl1, toControl2, out intersection))
            {
                return intersection;
            }
            else
            {
                // When IntersectLine reports no intersection, the midpoint of points 8 and 13 is
                // returned, whichever corner was asked for.
                return (desc.ControlPoints[8] + desc.ControlPoints[13]) / 2; 
            }
        }

        /// <summary>
        /// Splits surface into two sub surfaces.
        /// </summary>
        public void SplitAtX(float t, out BicubicBezierSurface s1, out BicubicBezierSurface s2)
        {
            // Each of the four rows (0–3, 4–7, 8–11, 12–15) becomes one cubic segment, so the
            // split runs along X only and every row is cut at the same t.
            CubicBezierSegment2[] horizontalSegments = new CubicBezierSegment2[4];

            //Create control points for each segment
            for (int i = 0; i < 4; ++i)
            {
                var horizontalSegment = new CubicBezierSegment2
                {
                    From = controlPoints[i * 4 + 0],
                    Control1 = controlPoints[i * 4 + 1],
                    Control2 = controlPoints[i * 4 + 2],
                    To = controlPoints[i * 4 + 3]
                };

                horizontalSegments[i] = horizontalSegment;
            }

            CubicBezierSegment2[] s1Segments = new CubicBezierSegment2[4];
            CubicBezierSegment2[] s2Segments = new CubicBezierSegment2[4];

            for (int i = 0; i < 4; ++i)
            {
                horizontalSegments[i].Split(t, out s1Segments[i], out s2Segments[i]);
            }

            s1 = new BicubicBezierSurface();
            s2 = new BicubicBezierSurface();

            s1.subdivisionLevelX = subdivisionLevelX;
            s1.subdivisionLevelY = subdivisionLevelY;
            s2.subdivisionLevelX = subdivisionLevelX;
            s2.subdivisionLevelY = subdivisionLevelY;

            // Texture coordinates are split linearly at t along the top and bottom edges, whatever
            // the curve shape. With top-left (0,0), top-right (1,0) and t = 0.25, the shared edge
            // starts at (0.25,0); s1 keeps the left corners and s2 the right.
            s1.textureCoordinates[0] = textureCoordinates[0];
            s1.textureCoordinates[1] = Vector2.Lerp(textureCoordinates[0], textureCoordinates[1], t);
            s1.textureCoordinates[2] = textureCoordinates[2];
            s1.textureCoordinates[3] = Vector2.Lerp(textureCoordinates[2], textureCoordinates[3], t);
            s2.textureCoordinates[0] = Vector2.Lerp(textureCoordinates[0], textureCoordinates[1], t);
            s2.textureCoordinates[1] = textureCoordinates[1];
            s2.textureCoordinates[2] = Vector2.Lerp(textureCoordinates[2], textureCoordinates[3], t);
            s2.textureCoordinates[3] = textureCoordinates[3];

            for (int i = 0; i < 4; ++i)
            {
                // s1 takes the first part of every row split and s2 the second, so both new grids
                // keep the same row order.
                s1.controlPoints[i * 4 + 0] = s1Segments[i][0];
                s1.controlPoints[i * 4 + 1] = s1Segments[i][1];
                s1.controlPoints[i * 4 + 2] = s1Segments[i][2];
                s1.controlPoints[i * 4 + 3] = s1Segments[i][3];

                s2.controlPoints[i * 4 + 0] = s2Segments[i][0];
                s2.controlPoints[i * 4 + 1] = s2Segments[i][1];
                s2.controlPoints[i * 4 + 2] = s2Segments[i][2];
                s2.controlPoints[i * 4 + 3] = s2Segments[i][3];
            }
        }

        /// <summary>
        /// Descriptor from four corners of the quad
        /// </summary>
        public static BicubicBezierSurface FromKnots(BicubicBezierSurfaceKnot topLeft, BicubicBezierSurfaceKnot topRight, BicubicBezierSurfaceKnot bottomLeft, BicubicBezierSurfaceKnot bottomRight)
        {
            var descriptor = new BicubicBezierSurface();

            //Top edge
            descriptor.ControlPoints[0] = topLeft.Position;
            // Knot handles are offsets from the knot position, so each edge point is position plus
            // handle. The top edge uses the left knot's right handle and the right knot's left
            // handle.
            descriptor.ControlPoints[1] = topLeft.Position + topLeft.RightHandle;
            descriptor.ControlPoints[2] = topRight.Position + topRight.LeftHandle;
            descriptor.ControlPoints[3] = topRight.Position;

            //Control points connecting to edges
            descriptor.ControlPoints[4] = topLeft.Position + topLeft.BottomHandle;
            // Points 4, 7, 8 and 11 come from the vertical handles: the top knots' bottom handles
            // and the bottom knots' top handles.
            descriptor.ControlPoints[7] = topRight.Position + topRight.BottomHandle;
            descriptor.ControlPoints[8] = bottomLeft.Position + bottomLeft.TopHandle;
            descriptor.ControlPoints[11] = bottomRight.Position + bottomRight.TopHandle;

            //Bottom edge
            descriptor.ControlPoints[12] = bottomLeft.Position;
            descriptor.ControlPoints[13] = bottomLeft.Position + bottomLeft.RightHandle;
            descriptor.ControlPoints[14] = bottomRight.Position + bottomRight.LeftHandle;
            descriptor.ControlPoints[15] = bottomRight.Position;

            //Compute inner control points from four corners
            if (topLeft.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                descriptor.ControlPoints[5].X = descriptor.ControlPoints[4].X + (descriptor.ControlPoints[7].X - descriptor.ControlPoints[4].X) / 3.0f;
                descriptor.ControlPoints[5].Y = descriptor.ControlPoints[1].Y + (descriptor.ControlPoints[13].Y - descriptor.ControlPoints[1].Y) / 3.0f;
            }
            else
            {
                descriptor.ControlPoints[5] = GetHandleIntersection(descriptor, 0, 1, 4);
            }

            if (topRight.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                descriptor.ControlPoints[6].X = descriptor.ControlPoints[4].X + (descriptor.ControlPoints[7].X - descriptor.ControlPoints[4].X) * 2.0f / 3.0f;
                descriptor.ControlPoints[6].Y = descriptor.ControlPoints[2].Y + (descriptor.ControlPoints[14].Y - descriptor.ControlPoints[2].Y) / 3.0f;
            }
            else
            {
                descriptor.ControlPoints[6] = GetHandleIntersection(descriptor, 3, 2, 7);
            }

            if (bottomLeft.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                descriptor.ControlPoints[9].X = descriptor.ControlPoints[8].X + (descriptor.ControlPoints[11].X - descriptor.ControlPoints[8].X) / 3.0f;
                descriptor.ControlPoints[9].Y = descriptor.ControlPoints[13].Y + (descriptor.ControlPoints[1].Y - descriptor.ControlPoints[13].Y) / 3.0f;
            }
            else
            {
                descriptor.ControlPoints[9] = GetHandleIntersection(descriptor, 12, 13, 8);
            }

            if (bottomRight.InterpolationMode == ControlPointInterpolationMode.Linear)
            {
                descriptor.ControlPoints[10].X = descriptor.ControlPoints[8].X + (descriptor.ControlPoints[11].X - descriptor.ControlPoints[8].X) * 2.0f / 3.0f;
                descriptor.ControlPoints[10].Y = descriptor.ControlPoints[14].Y + (descriptor.ControlPoints[2].Y - descriptor.ControlPoints[14].Y) / 3.0f;
            }
            else
            {
                descriptor.ControlPoints[10] = GetHandleIntersection(descriptor, 15, 14, 11);
            }

            descriptor.TextureCoordinates[0] = topLeft.TextureCoordinate;
            descriptor.TextureCoordinates[1] = topRight.TextureCoordinate;
            descriptor.TextureCoordinates[2] = bottomLeft.TextureCoordinate;
            descriptor.TextureCoordinates[3] = bottomRight.TextureCoordinate;

            //compute inner cage (control points 5 6 9 10)
            var cage = descriptor.ControlPoints;
            // Each inner point completes the parallelogram of its corner and two neighbouring edge
            // points: 5 from 0, 1, 4; 6 from 3, 2, 7; 9 from 12, 13, 8; 10 from 15, 14, 11. With
            // point 0 at (0,0), 1 at (1,0) and 4 at (0,1), point 5 becomes (1,1).
            cage[5] = cage[1] + cage[4] - cage[0];
            cage[6] = cage[2] + cage[7] - cage[3];
            cage[9] = cage[8] + cage[13] - cage[12];
            cage[10] = cage[11] + cage[14] - cage[15];

            return descriptor;
        }
    }
}
