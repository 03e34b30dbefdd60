/*
 * Exposes SharpDX vector arithmetic as library nodes, split into a 2D class and a 3D class that
 * both register under the VectorNodes library. Nearly every method is a one-line pass-through to
 * the matching Vector2, Vector3 or Vector4 static, so results follow SharpDX conventions: row
 * vectors multiplied by the matrix, with translation in the fourth row. Transform nodes come in
 * pairs, one taking separate floats and one taking a vector. Default attributes give vector
 * parameters preset component values.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;
namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("VectorNodes")]
    [ComVisible(false)]
    public static class Vectors2Ops
    {
        /// <summary>
        /// Scales to length 1: (3, 4) becomes (0.6, 0.8).
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.normalize", "Normalize", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 Normalize2(Vector2 input)
        { return Vector2.Normalize(input); }

        [Metadata("flt.library.maths.vectors.2d.length", "Length", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Length2(Vector2 input)
        { return input.Length(); }

        /// <summary>
        /// Straight-line distance: from (0, 0) to (3, 4) is 5. Only this node and Distance3 carry
        /// Reduce and ClosedDelegate ids in this file.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.distance", "Distance", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.maths.vectors.2d.distance.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.maths.vectors.2d.distance.closed")]
        public static float Distance(Vector2 input1, Vector2 input2)
        { return Vector2.Distance(input1, input2); }

        /// <summary>
        /// Skips the square root, so (0, 0) to (3, 4) gives 25. This is enough when only comparing
        /// distances.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.distancesquared", "DistanceSquared", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float DistanceSquared(Vector2 input1, Vector2 input2)
        { return Vector2.DistanceSquared(input1, input2); }

        /// <summary>
        /// amount 0 returns input1, 1 returns input2 and 0.5 the midpoint. Values outside 0..1
        /// extrapolate along the line.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.lerp", "Lerp", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 Lerp2(Vector2 input1, Vector2 input2, float amount)
        { return Vector2.Lerp(input1, input2, amount); }

        /// <summary>
        /// Corner defaults span the unit square from (0, 0) to (1, 1), with the bottom corners at
        /// the larger Y. ValueMap.BiLerp does the blend of the four corners by amount.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.bilerp", "Bilinear", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 Bilinear([Default(0.0f, 0.0f)] Vector2 topLeft, [Default(1.0f, 0.0f)] Vector2 topRight, [Default(0.0f, 1.0f)] Vector2 bottomLeft, [Default(1.0f, 1.0f)] Vector2 bottomRight, Vector2 amount)
        { return Core.Maths.ValueMap.BiLerp(topLeft, topRight, bottomLeft, bottomRight, amount); }

        /// <summary>
        /// (1, 2) dot (3, 4) is 11. The result is zero when the vectors are perpendicular.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.dot", "DotProduct", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float DotProduct2(Vector2 input1, Vector2 input2)
        { return Vector2.Dot(input1, input2); }

        /// <summary>
        /// Takes a single vector and returns it turned a quarter turn as (-Y, X): (1, 0) becomes
        /// (0, 1), and (0, 1) becomes (-1, 0). The result is perpendicular to the input and has the
        /// same length.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.cross", "CrossProduct", "2d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector2 CrossProduct2(Vector2 input)
        { return new Vector2(-input.Y, input.X); }

        /// <summary>
        /// SharpDX TransformCoordinate treats the point as (x, y, 0, 1), applies the matrix and
        /// divides by the resulting w, so both translation and projection take effect.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.transformcoordinate", "TransformCoordinate", "2d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector2 TransformCoordinate(Matrix transformIn, float x, float y, float z)
        { return Vector2.TransformCoordinate(new Vector2(x, y), transformIn); }

        /// <summary>
        /// Same transform as the float overload above, with the point given as a Vector2.
        /// </summary>
        [Metadata("flt.library.maths.vectors.2d.transformcoordinatevector", "TransformCoordinate", "2d", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector2 TransformCoordinate(Matrix transformIn, Vector2 position)
        { return Vector2.TransformCoordinate(position, transformIn); }
    }

    [FunctionLibrary("VectorNodes")]
    [ComVisible(false)]
    public static class Vectors3Ops
    {
        /// <summary>
        /// Component-wise product, not a dot or cross product: (1, 2, 3) * (4, 5, 6) is (4, 10,
        /// 18).
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.multiply", "*", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Multiply3(Vector3 input1, Vector3 input2)
        { return input1 * input2; }

        /// <summary>
        /// Scales every component: (1, 2, 3) * 2 is (2, 4, 6).
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.multiplyscalar", "*", "3d.Scalar", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Multiply3Scalar(Vector3 input1, float input2)
        { return input1 * input2; }

        /// <summary>
        /// input1 minus input2, so the result points from input2 toward input1.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.subtract", "-", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Subtract3(Vector3 input1, Vector3 input2)
        { return input1 - input2; }

        [Metadata("flt.library.maths.vectors.3d.dot", "DotProduct", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float DotProduct3(Vector3 input1, Vector3 input2)
        { return Vector3.Dot(input1, input2); }

        /// <summary>
        /// Follows argument order: (1, 0, 0) cross (0, 1, 0) is (0, 0, 1), and swapping the inputs
        /// negates the result.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.cross", "CrossProduct", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 CrossProduct3(Vector3 input1, Vector3 input2)
        { return Vector3.Cross(input1, input2); }

        [Metadata("flt.library.maths.vectors.3d.normalize", "Normalize", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Normalize3(Vector3 input)
        { return Vector3.Normalize(input); }

        [Metadata("flt.library.maths.vectors.3d.length", "Length", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float Length3(Vector3 input)
        { return input.Length(); }

        [Metadata("flt.library.maths.vectors.3d.distance", "Distance", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [Reduce("flt.library.maths.vectors.3d.distance.reduce", MainParameterOrder.Head)]
        [ClosedDelegate("flt.library.maths.vectors.3d.distance.closed")]
        public static float Distance3(Vector3 input1, Vector3 input2)
        { return Vector3.Distance(input1, input2); }

        /// <summary>
        /// No square root: from the origin to (1, 2, 2) this gives 9 where Distance3 gives 3.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.distancesquared", "DistanceSquared", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static float DistanceSquared3(Vector3 input1, Vector3 input2)
        { return Vector3.DistanceSquared(input1, input2); }

        /// <summary>
        /// Computes input - 2 * dot(input, normal) * normal, mirroring input across the plane with
        /// that normal. With the default normal (0, 1, 0), the input (1, -1, 0) becomes (1, 1, 0).
        /// A normal that is not unit length scales the correction term.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.reflect", "Reflect", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Reflect3(Vector3 input, [Default(0f, 1f, 0f)] Vector3 normal)
        { return Vector3.Reflect(input, normal); }

        /// <summary>
        /// Computes input1 + amount1 * (input2 - input1) + amount2 * (input3 - input1). With every
        /// default: (-1, 0, 0) + 0.5 * (1, 1, 0) + 0.5 * (2, 0, 0) = (0.5, 0.5, 0).
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.barycentric", "Barycentric", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Barycentric([Default(-1f, 0f, 0f)] Vector3 input1, [Default(0f, 1f, 0f)] Vector3 input2, [Default(1f, 0f, 0f)] Vector3 input3, float amount1 = 0.5f, float amount2 = 0.5f)
        { return Vector3.Barycentric(input1, input2, input3, amount1, amount2); }

        /// <summary>
        /// MathUtils.Polar returns one Vector3, and its X, Y and Z are unpacked into pitch, yaw and
        /// length in that order.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.polar", "Polar", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static void Polar([Default(0f, 0f, -1f)] Vector3 input, out float pitch, out float yaw, out float length)
        { var res = Core.Maths.MathUtils.Polar(input); pitch = res.X; yaw = res.Y; length = res.Z; }

        /// <summary>
        /// Takes the same pitch, yaw, length triple that Polar outputs and passes it unchanged to
        /// MathUtils.Cartesian, with length defaulting to 1.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.cartesian", "Cartesian", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Cartesian(float pitch, float yaw, float length = 1f)
        { return Core.Maths.MathUtils.Cartesian(pitch, yaw, length); }

        /// <summary>
        /// The same linear blend as the 2D Lerp2, applied to three components.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.lerp", "Lerp", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        public static Vector3 Lerp2(Vector3 input1, Vector3 input2, float amount)
        { return Vector3.Lerp(input1, input2, amount); }

        //Transforms
        [Metadata("flt.library.maths.vectors.3d.transformcoordinate", "TransformCoordinate", "3d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 TransformCoordinate(Matrix transformIn, float x, float y, float z)
        { return Vector3.TransformCoordinate(new Vector3(x, y, z), transformIn); }

        /// <summary>
        /// Both 3D TransformCoordinate nodes treat the point as (x, y, z, 1), apply the full matrix
        /// and divide by the resulting w. Translation and projection therefore take effect, and the
        /// answer is back in 3D.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.transformcoordinatevector", "TransformCoordinate", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 TransformCoordinateVector(Matrix transformIn, Vector3 position)
        { return Vector3.TransformCoordinate(position, transformIn); }

        /// <summary>
        /// Uses only the upper 3x3 part of the matrix, so translation is ignored: a pure
        /// translation leaves (0, 1, 0) unchanged. The result is not renormalized, so a scaling
        /// matrix changes its length.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.transformnormal", "TransformNormal", "3d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 TransformNormal(Matrix transformIn, float x, float y, float z)
        { return Vector3.TransformNormal(new Vector3(x, y, z), transformIn); }

        [Metadata("flt.library.maths.vectors.3d.transformnormalvector", "TransformNormal", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 TransformNormal(Matrix transformIn, Vector3 position)
        { return Vector3.TransformNormal(position, transformIn); }

        /// <summary>
        /// Appends w = 1 and applies the full 4x4 matrix. Unlike TransformCoordinate, it returns
        /// the raw Vector4 without dividing by w, so a projection matrix yields clip-space output
        /// that still includes w.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.transformpoint", "TransformPoint", "3d", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector4 TransformPoint(Matrix transformIn, float x, float y, float z)
        { return Vector4.Transform(new Vector4(x, y, z, 1), transformIn); }

        /// <summary>
        /// Same as TransformPoint, with X, Y and Z copied from the Vector3 into the Vector4 before
        /// the transform.
        /// </summary>
        [Metadata("flt.library.maths.vectors.3d.transformpointvector", "TransformPoint", "3d", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector4 TransformPointVector(Matrix transformIn, Vector3 point)
        { return Vector4.Transform(new Vector4(point.X, point.Y, point.Z, 1), transformIn); }
    }
}
