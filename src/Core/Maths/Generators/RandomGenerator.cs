/*
 * Fills or creates float, integer and vector arrays with pseudo-random values from a freshly
 * seeded System.Random per call, so a given seed always yields the same data. Most float overloads
 * take a uniform value from 0 to 1, subtract 0.5, scale by a width and add an offset. The results
 * are spread over the width and centred on the offset. The GPU Pipeline overloads write a count of
 * elements starting at writeOffset inside a larger buffer. The other overloads cover a whole array
 * or allocate one of the given count.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

namespace SeldaVik.Core.Maths.Generators {
    [ComVisible(false)]
    public static class RandomGenerator {
        #region GPU Pipeline
        public static void GenerateFloat(Single offset, Single width, Int32 seed, Single[] data, Int32 writeOffset, Int32 elementCount)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < elementCount; i++)
            {
                // Example: width 4 and offset 10 give values from 8 up to 12.
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= width;
                f += offset;
                // The caller must keep writeOffset + elementCount within data; only that slice is
                // written.
                data[i + writeOffset] = f;
            }
        }
        /// <summary>
        /// Components are drawn X then Y for each element, so changing the axis order or count
        /// changes every later value for the same seed.
        /// </summary>
        public static void GenerateVector2(Vector2 offset, Vector2 width, Int32 seed, Vector2[] data, Int32 writeOffset, Int32 elementCount)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < elementCount; i++)
            {
                Single fx = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                fx *= width.X;
                fx += offset.X;

                Single fy = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                fy *= width.Y;
                fy += offset.Y;

                data[i + writeOffset].X = fx;
                data[i + writeOffset].Y = fy;
            }
        }
        public static void GenerateVector3(Vector3 offset, Vector3 width, Int32 seed, Vector3[] data, Int32 writeOffset, Int32 elementCount)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < elementCount; i++)
            {
                Single fx = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                fx *= width.X;
                fx += offset.X;

                Single fy = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                fy *= width.Y;
                fy += offset.Y;

                Single fz = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                fz *= width.Z;
                fz += offset.Z;

                data[i + writeOffset].X = fx;
                data[i + writeOffset].Y = fy;
                data[i + writeOffset].Z = fz;
            }
        }
        #endregion
        public static void GenerateFloat(Single[] data, Int32 seed)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                // Unlike the other float overloads, these values are not centred: they run from 0
                // toward 1.
                Single f = Convert.ToSingle(rand.NextDouble());
                data[i] = f;
            }
        }
        public static void GenerateFloat(Single[] data, Int32 seed, Single width)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= width;
                data[i] = f;
            }
        }
        public static void GenerateFloat(Single[] data, Int32 seed, Single width, Single offset)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= width;
                f += offset;
                data[i] = f;
            }
        }

        public static void GenerateInt(Int32[] data, Int32 seed, Int32 minidx = 0, Int32 maxidx = Int32.MaxValue)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                // Next excludes maxidx, so the default range is 0 to Int32.MaxValue − 1; a minidx
                // above maxidx throws.
                data[i] = rand.Next(minidx, maxidx);
            }
        }
        /// <summary>
        /// Allocates count elements and fills them through the array overload, with the same seed
        /// behaviour.
        /// </summary>
        public static UInt32[] GenerateUInt(Int32 count, Int32 seed, Int32 minidx = 0, Int32 maxidx = Int32.MaxValue)
        {
            UInt32[] data = new UInt32[count];
            GenerateUInt(data, seed, minidx, maxidx);
            return data;
        }
        public static void GenerateUInt(UInt32[] data, Int32 seed, Int32 minidx = 0, Int32 maxidx = Int32.MaxValue)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                // A negative result from a negative minidx wraps to a large unsigned value in the
                // cast.
                data[i] = (UInt32)rand.Next(minidx, maxidx);
            }
        }
        /// <summary>
        /// Same as the in-place width overload but allocates count values; with the same seed and
        /// width both give the same numbers.
        /// </summary>
        public static Single[] GenerateFloat(Int32 count, Int32 seed, Single width)
        {
            Single[] data = new Single[count];
            Random rand = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= width;
                data[i] = f;
            }
            return data;
        }
        public static Single[] GenerateFloat(Int32 count, Int32 seed, Single width, Single initial)
        {
            Single[] data = new Single[count];
            Random rand = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= width;
                f += initial;
                data[i] = f;
            }
            return data;
        }

        public static Vector2[] GenerateVector2(Int32 count, Int32 seed, Vector2 scale)
        {
            Vector2[] data = new Vector2[count];
            Random rand = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= scale.X;
                Single f2 = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f2 *= scale.Y;
                data[i] = new Vector2(f, f2);
            }
            return data;
        }
        /// <summary>
        /// Each value is centred on input and spread by scale per axis.
        /// </summary>
        public static Vector2[] GenerateVector2(Int32 count, Int32 seed, Vector2 scale, Vector2 input)
        {
            Vector2[] data = new Vector2[count];
            Random rand = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f *= scale.X;
                Single f2 = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                f2 *= scale.Y;
                data[i] = new Vector2(f, f2) + input;
            }
            return data;
        }
        /// <summary>
        /// Uses one width for both axes by delegating to the scale overload, so its output matches
        /// that overload for the same seed.
        /// </summary>
        public static Vector2[] GenerateVector2(Int32 count, Int32 seed, Single width)
        {
            return GenerateVector2(count, seed, new Vector2(width, width));
        }

        /// <summary>
        /// Each element draws X, Y and Z in turn with the same width on every axis, centred on
        /// zero.
        /// </summary>
        public static void GenerateVector3(Vector3[] data, Int32 seed, Single width)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].X = f * width;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Y = f * width;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Z = f * width;
            }
        }
        public static void GenerateVector3(Vector3[] data, Int32 seed, Single width, Vector3 initial)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].X = initial.X + f * width;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Y = initial.Y + f * width;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Z = initial.Z + f * width;
            }
        }
        /// <summary>
        /// Per-axis widths, with each component centred on the matching component of initial.
        /// </summary>
        public static void GenerateVector3(Vector3[] data, Int32 seed, Vector3 width, Vector3 initial)
        {
            Random rand = new Random(seed);
            for (int i = 0; i < data.Length; i++)
            {
                Single f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].X = initial.X + f * width.X;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Y = initial.Y + f * width.Y;

                f = Convert.ToSingle(rand.NextDouble()) - 0.5f;
                data[i].Z = initial.Z + f * width.Z;
            }
        }
        /// <summary>
        /// Allocates and fills through the in-place overload, so the same count and seed reproduce
        /// the same points.
        /// </summary>
        public static Vector3[] GenerateVector3(Int32 count, Int32 seed, Single width)
        {
            Vector3[] data = new Vector3[count];
            GenerateVector3(data, seed, width);
            return data;
        }
        public static Vector3[] GenerateVector3(Int32 count, Int32 seed, Vector3 width, Vector3 initial)
        {
            Vector3[] data = new Vector3[count];
            GenerateVector3(data, seed, width, initial);
            return data;
        }
    }
}
