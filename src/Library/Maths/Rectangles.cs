/*
 * Static library of RectangleF helpers exposed as nodes. It creates rectangles from a top-left or
 * centre point, reads centre and size, scales width and height about a chosen edge, and tests
 * containment and overlap. Rectangles are structs passed by value, so each method edits and
 * returns its own copy and the caller's value is untouched. The geometric tests go to SharpDX, and
 * the point-list bounds go to BoundsBuilders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Maths
{
    [ComVisible(false)]
    [FunctionLibrary("Rectangles")]
    public static class Rectangles
    {
        #region RectangleFunctions

        [Metadata("flt.library.maths.rectangle.center", "Center", "Rectangle", Author = "Seldavik", Help = "Gets rectangle center")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 Center(RectangleF input)
        {
            return input.Center;
        }

        [Metadata("flt.library.maths.rectangle.size", "Size", "Rectangle", Author = "Seldavik", Help = "Gets rectangle size")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 Size(RectangleF input)
        {
            // Width and height are packed as X and Y of the result.
            return new Vector2(input.Width, input.Height);
        }

        [Metadata("flt.library.maths.rectangle.join", "Rectangle", "Join", Author = "Seldavik", Help = "Creates a rectangle using top left as input")]
        [Slicewise(false)]
        [Operator(false)]
        public static RectangleF JoinRectangle(float x, float y, float width = 1f, float height = 1f)
        {
            // x and y become the top-left corner; width and height default to 1, giving a unit
            // rectangle.
            return new RectangleF(x, y, width, height);
        }

        [Metadata("flt.library.maths.rectangle.joincenter", "Rectangle", "Join", SubCategory = "Center", Author = "Seldavik", Help = "Creates a rectangle using center as input")]
        [Slicewise(false)]
        [Operator(false)]
        public static RectangleF JoinRectangleCenter(float centerX, float centerY, float width = 1f, float height = 1f)
        {
            // Stepping back from the centre by half the size gives the top-left corner. For
            // example, centre (2, 3) with width 4 and height 2 gives a rectangle at (0, 2) sized 4
            // by 2.
            return new RectangleF(centerX-(width*0.5f), centerY-(height*0.5f), width, height);
        }

        [Metadata("flt.library.maths.rectangle.scalevector", "ScaleBounds", "Rectangle", SubCategory = "Vector", Author = "Seldavik", Help = "Scales width and height of rectangle")]
        [Slicewise(false)]
        [Operator(false)]

        [ClosedDelegate("flt.library.maths.rectangle.scalevector.closeddelegate")]
        public static RectangleF ScaleBoundsRelativeVector(RectangleF input, Vector2 scaling)
        {
            // X and Y are left alone, so the top-left corner stays fixed while each axis scales by
            // its own factor.
            input.Width = input.Width*scaling.X;
            input.Height = input.Height*scaling.Y;
            return input;
        }

        [Metadata("flt.library.maths.rectangle.scale", "ScaleBounds", "Rectangle", SubCategory = "", Author = "Seldavik", Help = "Scales width and height of rectangle")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.maths.rectangle.scale.closeddelegate")]
        public static RectangleF ScaleBoundsRelative(RectangleF input, float x=1f, float y=1f, bool right = false, bool bottom=false )
        {
            // When right is set, X moves by the width that was lost, so the right edge stays put.
            // For example, X 10, width 4 and x 0.5 give width 2 and X 12, with the right edge
            // still at 14. Otherwise the left edge is the one that stays fixed.
            if(right)
            {
                float newWidth = input.Width*x;
                float diffWidth = input.Width-newWidth;
                input.Width = newWidth;
                input.X = input.X+diffWidth;
            }
            else
            {
                input.Width=input.Width*x;
            }

            // The vertical case mirrors this: with bottom set, Y + Height stays constant,
            // otherwise Y stays fixed.
            if(bottom)
            {
                float newHeight = input.Height*y;
                float diffHeight= input.Height-newHeight;
                input.Height = newHeight;
                input.Y = input.Y+diffHeight;
            }
            else
            {
                input.Height=input.Height*y;
            }

            return input;
        }

        [Metadata("flt.library.maths.rectangle.containspoint", "Contains", "Rectangle",SubCategory="Point", Author = "Seldavik", Help = "Tests if rectangle contains a point")]
        [Slicewise(false)]
        [Operator(false)]

        [ClosedDelegate("flt.library.maths.rectangle.containspoint.closeddelegate")]
        public static bool ContainsPoint(RectangleF input, Vector2 point)
        {
            // SharpDX's RectangleF.Contains decides whether the point counts as inside, including
            // how points on the edges are treated.
            return input.Contains(point);
        }

        [Metadata("flt.library.maths.rectangle.containsrectangle", "Contains", "Rectangle",SubCategory="Rectangle", Author = "Seldavik", Help = "Tests if rectangle contains another rectangle")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool ContainsRectangle(RectangleF input, RectangleF other)
        {
            bool test;
            // This ref/out overload of SharpDX's Contains hands back its answer through test,
            // which is then returned.
            input.Contains(ref other, out test);
            return test;
        }

        [Metadata("flt.library.maths.rectangle.intersectsrectangle", "Intersects", "Rectangle",SubCategory="Rectangle", Author = "Seldavik", Help = "Tests if rectangle intersects with another rectangle")]
        [Slicewise(false)]
        [Operator(false)]
        public static bool InstersectsRectangle(RectangleF input, RectangleF other)
        {
            // Overlap is decided by SharpDX's RectangleF.Intersects.
            return input.Intersects(other);
        }

        [Metadata("flt.library.maths.rectangle.frompointlist", "FromPointList", "Rectangle", Author = "Seldavik")]
        [Operator(false)]
        public static BoundingBox ComputeBoundingRect(System.Collections.Generic.IReadOnlyList<Vector3> input)
        {
            // The points are turned into a 3D BoundingBox rather than a RectangleF, with all the
            // work done by BoundsBuilders.
            return BoundsBuilders.BoundingBoxFromPointList(input);
        }
        #endregion RectangleFunctions
    }
}
