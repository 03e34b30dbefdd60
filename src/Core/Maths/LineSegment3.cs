/*
 * A segment between two public 3d endpoints; Direction is recomputed from them on each read, and
 * LineSegment2.ToSegment3 builds these at a fixed z.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct LineSegment3
    {
        public Vector3 From;
        public Vector3 To;

        public LineSegment3(Vector3 from, Vector3 to)
        {
            this.From = from;
            this.To = to;
        }

        public Vector3 Direction
        {
            get { return Vector3.Normalize(this.To - this.From); }
        }
    }
}
