using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct LineSegment2
    {
        public Vector2 From;
        public Vector2 To;

        public LineSegment2(Vector2 from, Vector2 to)
        {
            this.From = from;
            this.To = to;
        }

        public Vector2 Direction
        {
            get { return Vector2.Normalize(this.To - this.From); }
        }

        /// <summary>
        /// Lengthens the segment by d at both ends, along its direction.
        /// </summary>
        public LineSegment2 Expand(float d)
        {
            Vector2 dir = this.Direction * d;
            return new LineSegment2(this.From - dir, this.To + dir);
        }

        public LineSegment3 ToSegment3(float z)
        {
            return new LineSegment3(new Vector3(this.From, z), new Vector3(this.To, z));
        }

        /// <summary>
        /// True when both segments cross; position is the crossing point of the two lines, or, when
        /// they are parallel, the point halfway from the end of the first to the start of the
        /// second.
        /// </summary>
        public static bool Intersects(LineSegment2 s1, LineSegment2 s2, out Vector2 position)
        {
            Vector2 d1 = s1.To - s1.From;
            Vector2 d2 = s2.To - s2.From;
            float denom = d1.X * d2.Y - d1.Y * d2.X;
            if (denom == 0.0f)
            {
                position = (s1.To + s2.From) * 0.5f;
                return false;
            }
            Vector2 o = s2.From - s1.From;
            float t = (o.X * d2.Y - o.Y * d2.X) / denom;
            float u = (o.X * d1.Y - o.Y * d1.X) / denom;
            position = s1.From + d1 * t;
            return t >= 0.0f && t <= 1.0f && u >= 0.0f && u <= 1.0f;
        }
    }
}
