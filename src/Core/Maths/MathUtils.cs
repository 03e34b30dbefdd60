using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class MathUtils
    {
        /// <summary>
        /// Integer division rounded up: 130 items in groups of 128 give 2.
        /// </summary>
        public static int iDivUp(int a, int b)
        {
            return (a % b != 0) ? (a / b + 1) : (a / b);
        }

        public static int AbsDiff(int a, int b)
        {
            return Math.Abs(a - b);
        }

        public static float MaxComponent(this Vector3 v)
        {
            return Math.Max(v.X, Math.Max(v.Y, v.Z));
        }

        public static Vector3 Size(this BoundingBox box)
        {
            return box.Maximum - box.Minimum;
        }

        /// <summary>
        /// The perpendicular of a 2d vector, turned a quarter counter-clockwise.
        /// </summary>
        public static Vector2 CrossProduct2(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        /// <summary>
        /// Squared distance on the unit torus, so points near opposite edges are close.
        /// </summary>
        public static float ToroidalDistanceSquared(Vector2 a, Vector2 b)
        {
            float dx = Math.Abs(a.X - b.X);
            float dy = Math.Abs(a.Y - b.Y);
            if (dx > 0.5f) dx = 1.0f - dx;
            if (dy > 0.5f) dy = 1.0f - dy;
            return dx * dx + dy * dy;
        }

        public static float ToroidalDistanceSquared(Vector3 a, Vector3 b)
        {
            float dx = Math.Abs(a.X - b.X);
            float dy = Math.Abs(a.Y - b.Y);
            float dz = Math.Abs(a.Z - b.Z);
            if (dx > 0.5f) dx = 1.0f - dx;
            if (dy > 0.5f) dy = 1.0f - dy;
            if (dz > 0.5f) dz = 1.0f - dz;
            return dx * dx + dy * dy + dz * dz;
        }

        /// <summary>
        /// p0 to p1 is the u edge at v 0, p3 to p2 the u edge at v 1.
        /// </summary>
        public static Vector3 BilinearInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u, float v)
        {
            return Vector3.Lerp(Vector3.Lerp(p0, p1, u), Vector3.Lerp(p3, p2, u), v);
        }

        public static Vector2 BilinearInterpolation(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float u, float v)
        {
            return Vector2.Lerp(Vector2.Lerp(p0, p1, u), Vector2.Lerp(p3, p2, u), v);
        }

        public static float EvaluateQuadraticBezier(float t, float from, float control, float to)
        {
            float it = 1.0f - t;
            return it * it * from + 2.0f * it * t * control + t * t * to;
        }

        public static float EvaluateQuadraticBezierDerivativw(float t, float from, float control, float to)
        {
            return 2.0f * (1.0f - t) * (control - from) + 2.0f * t * (to - control);
        }

        public static Vector2 EvaluateBezier(float t, Vector2 from, Vector2 control1, Vector2 control2, Vector2 to)
        {
            float it = 1.0f - t;
            return from * (it * it * it) + control1 * (3.0f * it * it * t) + control2 * (3.0f * it * t * t) + to * (t * t * t);
        }

        public static Vector3 EvaluateBezier(float t, Vector3 from, Vector3 control1, Vector3 control2, Vector3 to)
        {
            float it = 1.0f - t;
            return from * (it * it * it) + control1 * (3.0f * it * it * t) + control2 * (3.0f * it * t * t) + to * (t * t * t);
        }

        public static Vector2 EvaluateBezierDerivative(float t, Vector2 from, Vector2 control1, Vector2 control2, Vector2 to)
        {
            float it = 1.0f - t;
            return (control1 - from) * (3.0f * it * it) + (control2 - control1) * (6.0f * it * t) + (to - control2) * (3.0f * t * t);
        }

        public static Vector3 EvaluateBezierDerivative(float t, Vector3 from, Vector3 control1, Vector3 control2, Vector3 to)
        {
            float it = 1.0f - t;
            return (control1 - from) * (3.0f * it * it) + (control2 - control1) * (6.0f * it * t) + (to - control2) * (3.0f * t * t);
        }

        /// <summary>
        /// Crossing point of the two infinite lines a1-a2 and b1-b2; false when they are parallel.
        /// </summary>
        public static bool IntersectLine(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection)
        {
            Vector2 da = a2 - a1;
            Vector2 db = b2 - b1;
            float denom = da.X * db.Y - da.Y * db.X;
            if (denom == 0.0f)
            {
                intersection = Vector2.Zero;
                return false;
            }
            Vector2 o = b1 - a1;
            float t = (o.X * db.Y - o.Y * db.X) / denom;
            intersection = a1 + da * t;
            return true;
        }

        /// <summary>
        /// Left-handed look-at that falls back to the second up vector when the view direction is
        /// parallel to the first.
        /// </summary>
        public static Matrix SafeLookAtLH(Vector3 eye, Vector3 target, Vector3 up, Vector3 alternateUp)
        {
            Vector3 dir = Vector3.Normalize(target - eye);
            if (Math.Abs(Vector3.Dot(dir, Vector3.Normalize(up))) > 0.999f)
            {
                up = alternateUp;
            }
            return Matrix.LookAtLH(eye, target, up);
        }

        /// <summary>
        /// Inverse of Quaternion.RotationYawPitchRoll: X pitch, Y yaw, Z roll, in radians.
        /// </summary>
        public static Vector3 ToEuler(Quaternion q)
        {
            float sinPitch = 2.0f * (q.W * q.X - q.Y * q.Z);
            float pitch = (float)Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, sinPitch)));
            float yaw = (float)Math.Atan2(2.0f * (q.X * q.Z + q.W * q.Y), 1.0f - 2.0f * (q.X * q.X + q.Y * q.Y));
            float roll = (float)Math.Atan2(2.0f * (q.X * q.Y + q.W * q.Z), 1.0f - 2.0f * (q.X * q.X + q.Z * q.Z));
            return new Vector3(pitch, yaw, roll);
        }

        /// <summary>
        /// Packs a direction as X pitch, Y yaw (radians, as Matrix.RotationYawPitchRoll turns +Z)
        /// and Z length.
        /// </summary>
        public static Vector3 Polar(Vector3 v)
        {
            float length = v.Length();
            if (length == 0.0f)
            {
                return Vector3.Zero;
            }
            float pitch = (float)Math.Asin(Math.Max(-1.0f, Math.Min(1.0f, -v.Y / length)));
            float yaw = (float)Math.Atan2(v.X, v.Z);
            return new Vector3(pitch, yaw, length);
        }

        public static Vector3 Cartesian(float pitch, float yaw, float length)
        {
            float cp = (float)Math.Cos(pitch);
            return new Vector3(cp * (float)Math.Sin(yaw), -(float)Math.Sin(pitch), cp * (float)Math.Cos(yaw)) * length;
        }
    }
}
