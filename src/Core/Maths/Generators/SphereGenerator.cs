/*
 * Spreads points evenly over a sphere with a golden-angle spiral. The height steps evenly from
 * near one pole toward the other while the angle turns by about 2.4 radians per point. The Z axis
 * carries the height, and factor scales how much of the pole-to-pole span is used.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
namespace SeldaVik.Core.Maths.Generators {
    [ComVisible(false)]
    public static class SphereGenerator {
        public static void Generate(Vector3[] data, Vector3 center, Single radius, Single factor)
        {
            Single thetaRangeInRadians = (Single)(Math.PI * (3 - Math.Sqrt(5)));
            Single incrementStep = 1f / data.Length;
            // Example: 4 points with factor 1 step by 0.5 from 0.75 to −0.75; a factor above 1
            // drives y below −1, where 1 − y² goes negative and Math.Sqrt gives NaN.
            Single y_offset = factor * 2 * incrementStep;
            Single y = 1 - y_offset / 2;
            Single angle = 0;
            for (Int32 i = 0; i < data.Length; i++)
            {
                // Radius of the horizontal circle at height y on the unit sphere, later scaled by
                // radius.
                Single rxy = (Single)Math.Sqrt(1 - y * y);
                data[i].X = center.X + (Single)Math.Cos(angle) * rxy * radius;
                data[i].Y = center.Y + (Single)Math.Sin(angle) * rxy * radius;
                data[i].Z = center.Z + y * radius;
                y -= y_offset;
                angle += thetaRangeInRadians;
            }
        }

        public static Vector3[] Generate(Vector3 center, Single radius, Single factor, Int32 count)
        {
            Vector3[] data = new Vector3[count];
            Generate(data, center, radius, factor);
            return data;
        }
    }
}
