/*
 * Exposes SimplexNoise sampling in 2d and 3d as library functions. Each dimension has a component
 * form and a vector form that unpacks X, Y and Z into the same call. Octaves, frequency and
 * persist pass straight through, and the result is cast to float. The defaults of two octaves,
 * frequency 1 and persist 0.5 are C# optional parameters, so callers may omit them.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;

using SharpDX;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Noises")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Noises
    {
        [Metadata("flt.library.base.noises.simplex2", "Simplex", "2d", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplex2.closed")]
        public static float Simplex2d(float x, float y, int octaves = 2, float frequency = 1.0f, float persist = 0.5f)
        { return (float)SimplexNoise.Noise2D(x, y, octaves, frequency, persist); }

        /// <summary>
        /// Gives the same value as Simplex2d(input.X, input.Y, ...) with equal settings. Unlike the
        /// component form, it also declares Reduce with Head order.
        /// </summary>
        [Metadata("flt.library.base.noises.simplexvector2", "Simplex", "2d", SubCategory = "Vector",  Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplexvector2.closed")]
        [Reduce("flt.library.base.noises.simplexvector2.reduce", MainParameterOrder.Head)]
        public static float Simplex2dVector(Vector2 input, int octaves = 2, float frequency = 1.0f, float persist = 0.5f)
        { return (float)SimplexNoise.Noise2D(input.X, input.Y, octaves, frequency, persist); }

        [Metadata("flt.library.base.noises.simplex3", "Simplex", "3d", Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.base.noises.simplex3.closed")]
        public static float Simplex3d(float x, float y, float z, int octaves = 2, float frequency = 1.0f, float persist = 0.5f)
        { return (float)SimplexNoise.Noise3D(x, y, z, octaves, frequency, persist); }

        /// <summary>
        /// Matches Simplex3d(input.X, input.Y, input.Z, ...) with equal settings, and likewise adds
        /// Reduce with Head order.
        /// </summary>
        [Metadata("flt.library.base.noises.simplexvector3", "Simplex", "3d", SubCategory = "Vector", Author = "Seldavik", Help = "")]
        [ClosedDelegate("flt.library.base.noises.simplexvector3.closed")]
        [Reduce("flt.library.base.noises.simplexvector3.reduce", MainParameterOrder.Head)]
        [Slicewise(false)]
        [Operator(false)]
        public static float Simplex3dVector(Vector3 input, int octaves = 2, float frequency = 1.0f, float persist = 0.5f)
        { return (float)SimplexNoise.Noise3D(input.X, input.Y, input.Z, octaves, frequency, persist); }
    }
}
