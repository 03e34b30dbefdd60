using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Core.Maths.Generators
{
    /// <summary>
    ///     Helper methods to generate circular vector data
    /// </summary>
    [ComVisible(false)]
    public static class CircleGenerator
    {
        /// <summary>
        ///     Stores circular vector data in a given buffer
        /// </summary>
        /// <param name="data">The buffer array to store the vector data in.</param>
        /// <param name="center">The position of the center of the circle.</param>
        /// <param name="size">The x and y size of the circle.</param>
        /// <param name="cycles">The number of turns the points span.</param>
        /// <param name="phase">The starting angle, in turns.</param>
        /// <param name="writeIndex">The index at where to start writing.</param>
        /// <param name="count">The number of items in the array where to write.</param>
        public static void GenerateXY(Vector2[] data, Vector2 center, Vector2 size, float cycles, float phase, int writeIndex, int count)
        {
            // Both ends are included, so one full cycle makes the last point repeat the first. For
            // count 5 and cycles 1, the step is a quarter turn.
            float circumference = MathUtil.TwoPi * cycles;
            // A count of 1 divides by zero, giving an infinite step; only the first point is
            // written before that step is used.
            float angleStep     = circumference / (count - 1);
            float angle         = phase * MathUtil.TwoPi;

            for (var i = 0; i < count; i++)
            {
                Vector2 vertex;

                // size is a diameter, so it is halved to get the radius on each axis.
                vertex.X = Convert.ToSingle(0.5 * size.X * Math.Cos(angle));
                vertex.Y = Convert.ToSingle(0.5 * size.Y * Math.Sin(angle));

                data[i + writeIndex] = vertex + center;

                angle += angleStep;
            }

        }


        public static void GenerateXY(Vector2[] data, Vector2 center, Vector2 size, float cycles, float phase)
        {
            GenerateXY(data, center, size, cycles, phase, 0, data.Length);
        }

        /// <summary>
        ///     Generates a circle in the XY plane at the provided center point with the requested radius,
        ///     filling the whole buffer.
        /// </summary>
        /// <param name="data">The buffer to output the generated values in.</param>
        /// <param name="center">The center position of the circle</param>
        /// <param name="radius">The desired radius to use for the circle.</param>
        public static void GenerateXY(Vector3[] data, Vector3 center, float radius, float cycles, float phase)
        {
            int count       = data.Length;
            float angleStep = Convert.ToSingle((2.0 * Math.PI) * cycles / (count - 1.0));
            float angle     = Convert.ToSingle(phase * (2.0 * Math.PI));

            for (int i = 0; i < count; i++)
            {
                Vector3 vertex;

                vertex.X = Convert.ToSingle(radius * Math.Cos(angle));
                vertex.Y = Convert.ToSingle(radius * Math.Sin(angle));
                vertex.Z = 0;

                data[i] = vertex + center;

                angle += angleStep;
            }
        }

        /// <summary>
        ///     Generates a circle in the XZ plane at the provided center position with the requested radius,
        ///     filling the whole buffer.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="center"></param>
        /// <param name="radius"></param>
        public static void GenerateXZ(Vector3[] data, Vector3 center, float radius, float cycles, float phase)
        {
            // Same spacing as the XY version; the circle lies flat in the XZ plane.
            int count = data.Length;
            float angleStep = Convert.ToSingle((2.0 * Math.PI) * cycles / (count - 1.0));
            float angle = Convert.ToSingle(phase * (2.0 * Math.PI));

            for (int i = 0; i < count; i++)
            {
                Vector3 vertex;

                vertex.X = Convert.ToSingle(radius * Math.Cos(angle));
                vertex.Z = Convert.ToSingle(radius * Math.Sin(angle));
                vertex.Y = 0;

                data[i] = vertex + center;

                angle += angleStep;
            }
        }
    }
}
