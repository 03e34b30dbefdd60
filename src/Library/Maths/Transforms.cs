/*
 * Builds, combines and reads SharpDX matrices as a static library of standalone node functions,
 * with no shared state between calls. Many functions take an incoming matrix and left-multiply a
 * freshly built scale, rotation or translation onto it. With SharpDX row vectors, the new
 * operation therefore acts first, in the input's local space. Others build a matrix from scratch:
 * axis frames, full 3d transforms, view and projection matrices. A few read or write single
 * elements or the translation row. Angle inputs are in degrees and are converted with
 * ConstsF.DegreesToRadians before reaching SharpDX.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Provides functions for constructing and manipulating transform matrices.
    /// </summary>

    [FunctionLibrary("Transforms")]
    [ComVisible(false)]
    public static class Transforms
    {

        #region generic

        /// <summary>
        /// Matrix is a value type, so the caller receives its own copy and changing it cannot alter
        /// Matrix.Identity.
        /// </summary>
        [Metadata("flt.library.maths.transforms.identity", "Identity", "Transform", Author = "Seldavik", Help = "Creates an identity matrix")]
        [Operator(false)]
        public static Matrix Identity()
        {
            return Matrix.Identity;
        }

        /// <summary>
        /// Worked example: with transformIn a uniform scale of 2 and x = 1, a point at the origin
        /// first moves to (1, 0, 0) and is then scaled to (2, 0, 0), so the offset itself is scaled
        /// by the incoming matrix.
        /// </summary>
        [Metadata("flt.library.maths.transforms.translate", "Translate", "Transform", Author = "Seldavik", Help = "Creates a translation matrix")]
        [Slicewise(false), Operator(false)]
        [ClosedDelegate("flt.library.maths.transforms.translate.closed"), Reduce("flt.library.maths.transforms.translate.reduce", Runtime.MainParameterOrder.Head)]
        public static Matrix Translate(Matrix transformIn, float x, float y, float z)
        {
            // SharpDX uses row vectors, so the new translation on the left is applied before
            // transformIn, in the input's local space.
            return Matrix.Translation(new Vector3(x, y, z)) * transformIn;
        }

        /// <summary>
        /// Builds the same matrix as Translate for equal x, y and z, with the three components
        /// taken from a single vector.
        /// </summary>
        [Metadata("flt.library.maths.transforms.translatevector", "Translate", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a translation matrix from an input vector")]
        [Slicewise(false), Operator(false)]
        [ClosedDelegate("flt.library.maths.transforms.translatevector.closed"), Reduce("flt.library.maths.transforms.translatevector.reduce", Runtime.MainParameterOrder.Head)]
        public static Matrix TranslateVector(
            Matrix transformIn, 
            [ViewportTool(Runtime.ViewportToolType.Translate)]Vector3 XYZ)
        {
            return Matrix.Translation(XYZ) * transformIn;
        }


        /// <summary>
        /// Worked example: with transformIn a translation of (5, 0, 0) and x = 2, the point (1, 0,
        /// 0) becomes (2, 0, 0) and then (7, 0, 0), so the incoming translation is not scaled; the
        /// defaults of 1 return transformIn unchanged.
        /// </summary>
        [Metadata("flt.library.maths.transforms.scale", "Scale", "Transform", Author = "Seldavik", Help = "Creates a scale matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Scale(Matrix transformIn, float x = 1, float y = 1, float z = 1)
        {
            // The new scale is applied before the incoming transform, so it acts in local space.
            return Matrix.Scaling(x, y, z) * transformIn;
        }

        /// <summary>
        /// A zero component flattens that axis and makes the result singular, so a later Invert of
        /// it has no true inverse.
        /// </summary>
        [Metadata("flt.library.maths.transforms.scalevector", "Scale", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Scale a translation matrix from an input vector")]
        [Slicewise(false), Operator(false)]
        public static Matrix ScaleVector(
            Matrix transformIn, 
            [Name("XYZ"), Default(1f)]Vector3 XYZ)
        {
            return Matrix.Scaling(XYZ) * transformIn;
        }

        /// <summary>
        /// The single value scales all three axes equally; a negative value mirrors every axis at
        /// once.
        /// </summary>
        [Metadata("flt.library.maths.transforms.uniformscale", "UniformScale", "Transform", Author = "Seldavik", Help = "Creates a scale matrix from a single value")]
        [Slicewise(false), Operator(false)]
        public static Matrix UniformScale(Matrix transformIn, float scale = 1)
        {
            return Matrix.Scaling(scale) * transformIn;
        }

        /// <summary>
        /// The inputs arrive as pitch, yaw, roll, but the library call takes yaw first, so the
        /// first two arguments are swapped when passed on; each angle is converted from degrees.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotate", "Rotate", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Rotate(Matrix transformIn, float pitch, float yaw, float roll)
        {
            //Roations
            var rRotation = Matrix.RotationYawPitchRoll(
                yaw * ConstsF.DegreesToRadians,
                pitch * ConstsF.DegreesToRadians,
                roll * ConstsF.DegreesToRadians);

            // Left-multiplying means the rotation turns about the origin of transformIn's local
            // space, before any translation it holds.
            return rRotation * transformIn;
        }

        /// <summary>
        /// Each angle builds its own single-axis matrix, unlike Rotate's combined yaw-pitch-roll;
        /// worked example with x = 90 and y = 90: (0, 1, 0) turns to (0, 0, 1) about X, then to (1,
        /// 0, 0) about Y.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatexyz", "RotateXYZ", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateXYZ(Matrix transformIn, float x, float y, float z)
        {
            //Roations
            var rRotationX = Matrix.RotationX(x * ConstsF.DegreesToRadians);
            var rRotationY = Matrix.RotationY(y * ConstsF.DegreesToRadians);
            var rRotationZ = Matrix.RotationZ(z * ConstsF.DegreesToRadians);

            // With row vectors X is applied first, then Y, then Z, then the incoming transform.
            return rRotationX * rRotationY * rRotationZ * transformIn;
        }

        /// <summary>
        /// Shares its C# name with the Euler overload above and is told apart by the Quaternion
        /// parameter; q is not normalized here, so only a unit quaternion yields a pure rotation.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatequet", "RotateQuaternion", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateXYZ(Matrix transformIn, Quaternion q)
        {
            //Roations
            var rRotation = Matrix.RotationQuaternion(q);
            return rRotation * transformIn;
        }

        /// <summary>
        /// For the same three numbers this returns the same matrix as Rotate(transformIn,
        /// rotation.X, rotation.Y, rotation.Z).
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatevector", "Rotate", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateVector(Matrix transformIn, Vector3 rotation)
        {
            // The vector's X is pitch, Y is yaw and Z is roll, matching Rotate above.
            var rRotation = Matrix.RotationYawPitchRoll(
                rotation.Y * ConstsF.DegreesToRadians,
                rotation.X * ConstsF.DegreesToRadians,
                rotation.Z * ConstsF.DegreesToRadians);

            return rRotation * transformIn;
        }

        [Metadata("flt.library.maths.transforms.rotatevectorcenter", "RotateCenter", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a rotation matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateCenter(Matrix transformIn, Vector3 rotation, Vector3 center)
        {
            var rRotation = Matrix.RotationYawPitchRoll(
                rotation.Y * ConstsF.DegreesToRadians,
                rotation.X * ConstsF.DegreesToRadians,
                rotation.Z * ConstsF.DegreesToRadians);

            // Worked example: center (1, 0, 0) and rotation.Y = 180 take the point (2, 0, 0) to
            // (1, 0, 0), then to (-1, 0, 0), then back to (0, 0, 0), while the center itself stays
            // at (1, 0, 0).
            var movedOrigin = Matrix.Translation(center);
            var movedBack = Matrix.Translation(-center);
            // Moving by -center first makes center the pivot; the rotation is then undone back to
            // its place before transformIn applies.
            return movedBack * rRotation * movedOrigin * transformIn;
        }

        /// <summary>
        /// With row vectors, local X maps onto right, Y onto up and Z onto forward; the axes are
        /// neither normalized nor made perpendicular, so uneven or skewed input adds scale or
        /// shear.
        /// </summary>
        [Metadata("flt.library.maths.transforms.fromaxis", "FromAxis", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a matrix from the 3 axis system")]
        [Slicewise(false), Operator(false)]
        public static Matrix FromAxis(Vector3 right, Vector3 up, Vector3 forward)
        {
            var m = Matrix.Identity;
            // Rows one to three hold the axes and the fourth row stays the identity's, so the
            // result carries no translation.
            m.Row1 = new Vector4(right, 0);
            m.Row2 = new Vector4(up, 0);
            m.Row3 = new Vector4(forward, 0);
            return m;
        }

        [Metadata("flt.library.maths.transforms.coordinateframe", "CoordinateFrame", "Transform", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a matrix from the 3 axis system")]
        [Slicewise(false), Operator(false)]
        public static Matrix CoordinateFrame(Vector3 origin, Vector3 yaw, Vector3 pitch, Vector3 roll)
        {
            // These are component-wise products of origin with each vector, not cross products;
            // the up axis is negated.
            var axisZ = origin * roll;
            var axisY = origin * yaw * -1.0f;
            var axisX = origin * pitch;
            // The products go to FromAxis as right, up and forward in that order; for example,
            // origin (1, 1, 1) passes pitch, the negated yaw and roll through unchanged as the
            // three rows.
            return FromAxis(axisX, axisY, axisZ);
        }


        /// <summary>
        /// Worked example: x = 90 turns (0, 1, 0) into (0, 0, 1) before transformIn is applied.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatex", "RotateX", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using x axis only")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateX(Matrix transformIn, float x)
        {
            var r = Matrix.RotationX(x * ConstsF.DegreesToRadians);
            return r * transformIn;
        }

        /// <summary>
        /// Worked example: y = 90 turns (0, 0, 1) into (1, 0, 0) before transformIn is applied.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatey", "RotateY", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using y axis only")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateY(Matrix transformIn, float y)
        {
            var r = Matrix.RotationY(y * ConstsF.DegreesToRadians);
            return r * transformIn;
        }

        /// <summary>
        /// Worked example: z = 90 turns (1, 0, 0) into (0, 1, 0) before transformIn is applied.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotatez", "RotateZ", "Transform", Author = "Seldavik", Help = "Creates a rotation matrix using z axis only")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotateZ(Matrix transformIn, float z)
        {
            var r = Matrix.RotationZ(z * ConstsF.DegreesToRadians);
            return r * transformIn;
        }

        /// <summary>
        /// With the defaults, the axis is Y and the angle is 0, so the rotation is identity and
        /// transformIn comes back unchanged; a is in degrees.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotationaxis", "RotationAxis", "Transform", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix RotationAxis(Matrix transformIn, float axisX = 0, float axisY = 1, float axisZ = 0, float a = 0)
        {
            // The axis is passed as given, so a non-unit axis is not normalized here and a zero
            // axis gives no valid rotation.
            var m = Matrix.RotationAxis(new Vector3(axisX, axisY, axisZ), a * ConstsF.DegreesToRadians);
            return m * transformIn;
        }

        /// <summary>
        /// Same construction as RotationAxis with the axis given as one vector; here the angle has
        /// no default, while the axis defaults to Y through its attribute.
        /// </summary>
        [Metadata("flt.library.maths.transforms.rotationaxisvector", "RotationAxis", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix AxisAngle(Matrix transformIn, [Default(0, 1, 0)]Vector3 axis, float a)
        {
            var m = Matrix.RotationAxis(axis, a * ConstsF.DegreesToRadians);
            return m * transformIn;
        }

        /// <summary>
        /// The Z scale is fixed at 1 and the translation Z at 0, so depth passes through untouched.
        /// Worked example: with scaleX = 2, translateX = 3 and no rotation, the point (1, 0)
        /// becomes (2, 0) and then (5, 0).
        /// </summary>
        [Metadata("flt.library.maths.transforms.transform2d", "Transform", "2d", Author = "Seldavik", Help = "Creates a 2d transform matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transform2d(
            Matrix transformIn,
            float translateX, float translateY,
            float scaleX = 1, float scaleY = 1,
            float rotation = 0)
        {
            //Scaling factors
            var rZoom = Matrix.Scaling(new Vector3(scaleX, scaleY, 1));

            //Roations
            var rRotation = Matrix.RotationZ(rotation * ConstsF.DegreesToRadians * 2);

            //Translation
            var rTranslation = Matrix.Translation(translateX, translateY, 0);
            // Order is scale, then rotate about the origin, then translate, so rotation never
            // shifts the position.
            return rZoom * rRotation * rTranslation * transformIn;
        }

        /// <summary>
        /// Gives the same matrix as Transform2d when the vector components equal its separate
        /// inputs; scale defaults to (1, 1) through its attribute.
        /// </summary>
        [Metadata("flt.library.maths.transforms.transform2dvector", "Transform", "2d", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a 2d transform matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transform2dVector(
            Matrix transformIn,
            Vector2 translate,
            [Default(1, 1)]Vector2 scale,
            float rotation = 0)
        {
            //Scaling factors
            var rZoom = Matrix.Scaling(new Vector3(scale.X, scale.Y, 1));

            //Roations
            var rRotation = Matrix.RotationZ(rotation * ConstsF.DegreesToRadians * 2);

            //Translation
            var rTranslation = Matrix.Translation(translate.X, translate.Y, 0);
            return rZoom * rRotation * rTranslation * transformIn;
        }

        /// <summary>
        /// Width and height become the scale and the rectangle's center becomes the translation.
        /// Worked example: for X 10, Y 20, width 4, height 2, the center is (12, 21), and the point
        /// (0.5, 0.5) lands on (14, 22), the rectangle's far corner.
        /// </summary>
        [Metadata("flt.library.maths.transforms.transform2drectangle", "Transform", "2d", SubCategory = "Rectangle", Author = "Seldavik", Help = "Creates a 2d transform matrix from a rectangle")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transform2dRectangle(
            Matrix transformIn,
            RectangleF rectangle,
            float rotation = 0)
        {
            //Scaling factors
            var rZoom = Matrix.Scaling(new Vector3(rectangle.Width, rectangle.Height, 1));

            //Roations
            var rRotation = Matrix.RotationZ(rotation * ConstsF.DegreesToRadians * 2);

            var center = rectangle.Center;

            //Translation
            var rTranslation = Matrix.Translation(center.X, center.Y, 0);
            return rZoom * rRotation * rTranslation * transformIn;
        }

        /// <summary>
        /// Worked example: with scale (2, 2, 2), translate (0, 0, 5) and no rotation, the point (1,
        /// 0, 0) becomes (2, 0, 0) and then (2, 0, 5).
        /// </summary>
        [Metadata("flt.library.maths.transforms.transform3dvector", "Transform", "3d", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a 3d transform matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transform3d(
            [ViewportTool(Runtime.ViewportToolType.Translate)]Vector3 translate,
            [Default(1, 1, 1)]Vector3 scale,
            Vector3 rotate)
        {
            //Roations
            var r = Matrix.RotationYawPitchRoll(
                rotate.Y * ConstsF.DegreesToRadians,
                rotate.X * ConstsF.DegreesToRadians,
                rotate.Z * ConstsF.DegreesToRadians);

            //Translation
            var t = Matrix.Translation(translate);

            // Scale, then rotate, then translate; unlike the other nodes there is no incoming
            // matrix to chain onto.
            return Matrix.Scaling(scale) * r * t;
        }

        /// <summary>
        /// The scaling rotation is identity, so scaling runs along the world axes. Worked example:
        /// with center (1, 0, 0), scale 2 and no rotation or translation, the point (2, 0, 0) is
        /// one unit from the center, becomes two units away and lands on (3, 0, 0).
        /// </summary>
        [Metadata("flt.library.maths.transforms.transform3dvectorcenter", "TransformCenter", "3d", SubCategory = "Vector", Author = "Seldavik", Help = "Creates a 3d transform matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transform3dCenter(
            [ViewportTool(Runtime.ViewportToolType.Translate)]Vector3 translate,
            [Default(1, 1, 1)]Vector3 scale,
            Vector3 rotate,
            Vector3 center)
        {
            // The same center is used as scaling and rotation pivot, so both act around it before
            // translate is added.
            var m = Matrix.Transformation(center, Quaternion.Identity, scale, center, 
                Quaternion.RotationYawPitchRoll(
                rotate.Y * ConstsF.DegreesToRadians,
                rotate.X * ConstsF.DegreesToRadians,
                rotate.Z * ConstsF.DegreesToRadians),
                translate);

            return m;
        }
        #endregion

        #region Additional Transform Functions
        /// <summary>
        /// For a pure rotation the transpose equals the inverse; with a translation present, the
        /// fourth row moves into the fourth column instead.
        /// </summary>
        [Metadata("flt.library.maths.transforms.transpose", "Transpose", "Transform", Author = "Seldavik", Help = "Transposes current matrix")]
        [Slicewise(false), Operator(false)]
        public static Matrix Transpose(Matrix transformIn)
        {
            return Matrix.Transpose(transformIn);
        }

        /// <summary>
        /// For a valid input, Multiply(m, Invert(m)) gives identity within float precision, with
        /// the input's steps undone in reverse order.
        /// </summary>
        [Metadata("flt.library.maths.transforms.invert", "Invert", "Transform", Author = "Seldavik", Help = "Inverts current matrix")]
        [Slicewise(false) ,Operator(false)]
        public static Matrix Invert(Matrix transformIn)
        {
            // A singular input, such as one with a zero scale, has no true inverse.
            return Matrix.Invert(transformIn);
        }

        /// <summary>
        /// Order matters: with row vectors, input1 acts first, so Multiply(a scale of 2, a
        /// translation of (1, 0, 0)) maps (1, 0, 0) to (3, 0, 0), while swapping the inputs gives
        /// (4, 0, 0).
        /// </summary>
        [Metadata("flt.library.maths.transforms.multiply", "*", "Transform", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        public static Matrix Multiply(Matrix input1, Matrix input2)
        {
            return input1 * input2;
        }

        /// <summary>
        /// Builds a left-handed view matrix; with the defaults the eye sits at (0, 0, -1) and looks
        /// toward the zero-vector target along +Z with Y up. An eye equal to target, or an up
        /// parallel to the view direction, gives no defined view.
        /// </summary>
        [Metadata("flt.library.maths.transforms.lookatlhvector", "LookAtLH", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix LookAtVector(
            [ViewportTool(Runtime.ViewportToolType.Translate), Default(0, 0, -1)]Vector3 eye,
            Vector3 target,
            [Default(0, 1, 0)]Vector3 up)
        {
            return Matrix.LookAtLH(eye, target, up);
        }

        /// <summary>
        /// Takes the same inputs as the left-handed version, but builds the view in a right-handed
        /// space, so the view-space depth axis points the other way.
        /// </summary>
        [Metadata("flt.library.maths.transforms.lookatrhvector", "LookAtRH", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix LookAtVectorRH(
            [ViewportTool(Runtime.ViewportToolType.Translate), Default(0, 0, -1)]Vector3 eye,
            Vector3 target,
            [Default(0, 1, 0)]Vector3 up)
        {
            return Matrix.LookAtRH(eye, target, up);
        }

        /// <summary>
        /// Reads the fourth row, M41 to M43; for example, Translate(Identity(), 1, 2, 3) reads back
        /// (1, 2, 3).
        /// </summary>
        [Metadata("flt.library.maths.transforms.translationvector", "TranslationVector", "Transform", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        public static Vector3 TranslationVector(Matrix input)
        {
            return input.TranslationVector;
        }

        /// <summary>
        /// The default plane has normal (0, 1, 0) and distance 0, the plane y = 0; the matrix
        /// depends on the plane alone, with no incoming matrix.
        /// </summary>
        [Metadata("flt.library.maths.transforms.reflection", "Reflection", "Transform", Author = "Seldavik", Help = "")]
        [Slicewise(false), Operator(false)]
        public static Matrix Reflection([Default(0, 1, 0, 0)]Plane plane)
        {
            return plane.Reflection();
        }

        /// <summary>
        /// Worked example: with transformIn a scale of 2 and center (1, 0, 0), the point (1, 0, 0)
        /// stays put, while (2, 0, 0) moves to (3, 0, 0).
        /// </summary>
        [Metadata("flt.library.maths.transforms.center", "Center", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix Center(Matrix transformIn, Vector3 center)
        {
            var movedOrigin = Matrix.Translation(center);
            var movedBack = Matrix.Translation(-center);
            // Here the input matrix is wrapped between the two translations, so it acts as if
            // center were the origin.
            return movedBack * transformIn * movedOrigin;
        }

        /// <summary>
        /// Feeding in a Transform3d result with positive scales gives back its translate and scale,
        /// with the rotation as a quaternion rather than degrees.
        /// </summary>
        [Metadata("flt.library.maths.transforms.decompose", "Decompose", "Transform", SubCategory = "Vector", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static void Decompose(Matrix transformIn, out Vector3 translation, out Vector3 scale, out Quaternion rotation)
        {
            // The output order differs from the library call; the arguments are remapped by name.
            transformIn.Decompose(out scale, out rotation, out translation);
        }
        #endregion
        #region Matrix Elements

        /// <summary>
        /// Indices run row by row, so 0 is M11, 3 is M14 and 12 is M41, the translation X.
        /// </summary>
        [Metadata("flt.library.maths.transforms.getelement", "MatrixElement", "Matrix", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static float GetElement(Matrix transformIn, int index)
        {
            // The index wraps modulo 16, so 16 reads element 0 and -1 reads element 15.
            return transformIn[Core.Utilities.InfiniteModIndexer(index, 16)];
        }

        [Metadata("flt.library.maths.transforms.setelement", "SetMatrixElement", "Matrix", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix SetElement(Matrix transformIn, float value, int index)
        {
            // Matrix is a value type, so writing into the copy leaves the caller's matrix
            // untouched.
            var m = transformIn;
            // Unlike GetElement the index is not wrapped, so it must already lie in 0 to 15.
            m[index] = value;
            return m;
        }

        /// <summary>
        /// Shares its C# name with the single-element setter and is told apart by its parameter
        /// list; element order follows GetElement's row-by-row indexing.
        /// </summary>
        [Metadata("flt.library.maths.transforms.asmatrix", "AsMatrix", "Value", SubCategory = "", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix SetElement(Spread<float> items)
        {
            // Any count other than exactly 16 yields identity rather than a partly filled matrix.
            if (items.SliceCount == 16)
            {
                // Starting from all zeros is harmless because the loop below writes every one of
                // the 16 elements.
                Matrix m = new Matrix();
                for (int i = 0; i < 16; i++)
                {
                    // Indices run row by row, so items 12 to 14 land in the translation row.
                    m[i] = items[i];
                }
                return m;
            }
            return Matrix.Identity;
        }

        #endregion

        #region projection

        /// <summary>
        /// The defaults give width 2, height 2, near 0 and far 1, so x and y in -1 to 1 and z in 0
        /// to 1 map to themselves and the result is identity.
        /// </summary>
        [Metadata("flt.library.maths.transforms.ortholh", "Orthographic", "Transform", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix OtrthoLH(
            float width = 2,
            float height = 2,
            float nearPlane = 0,
            float farPlane = 1)
        {
            return Matrix.OrthoLH(width, height, nearPlane, farPlane);
        }

        /// <summary>
        /// With the defaults, x and y in -1 to 1 pass unchanged, while depth from 0.01 to 100 is
        /// mapped into 0 to 1.
        /// </summary>
        [Metadata("flt.library.maths.transforms.orthooffcenterlh", "Orthographic", "Transform", SubCategory = "OffCenter", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix OrthoLHOffCenter(
            float left = -1,
            float right = 1,
            float top = 1,
            float bottom = -1,
            float nearPlane = 0.01f,
            float farPlane = 100)
        {
            // The library takes bottom before top, so the parameters are reordered here.
            return Matrix.OrthoOffCenterLH(left, right, bottom, top, nearPlane, farPlane);
        }

        /// <summary>
        /// The field of view is vertical; with fov = 90 the y scale is 1 / tan(45°) = 1, and the x
        /// scale is that divided by aspect.
        /// </summary>
        [Metadata("flt.library.maths.transforms.perspectivefovlhvector", "PerspectiveFovLH", "Transform", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix PerspectiveFovLH(
           float fov = 45,
           float aspect = 1,
           float nearPlane = 0.01f,
           float farPlane = 100)
        {
            // The field of view is given in degrees and converted to radians.
            return Matrix.PerspectiveFovLH(fov * ConstsF.DegreesToRadians, aspect, nearPlane, farPlane);
        }

        /// <summary>
        /// Uses the same degree conversion as the left-handed version, but builds for a
        /// right-handed space, so depth runs the other way.
        /// </summary>
        [Metadata("flt.library.maths.transforms.perspectivefovrhvector", "PerspectiveFovRH", "Transform", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix PerspectiveFovRH(
           float fov = 45,
           float aspect = 1,
           float nearPlane = 0.01f,
           float farPlane = 100)
        {
            return Matrix.PerspectiveFovRH(fov * ConstsF.DegreesToRadians, aspect, nearPlane, farPlane);
        }

        /// <summary>
        /// The parameters are declared left, top, right, bottom, which differs from the off-center
        /// orthographic node's order, so callers passing by position must follow this list.
        /// </summary>
        [Metadata("flt.library.maths.transforms.perspoffcenter", "PerspectiveLH", "Transform", SubCategory = "OffCenter", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix PerpectiveOffCenter(
           float left = -1,
           float top = 1,
           float right = 1,
           float bottom = -1,
           float relativeToDistance = 1,
           float nearPlane = -10,
           float farPlane = 10
            )
        {
            // Arguments reorder to the library's left, right, bottom, top order.
            var m = Matrix.PerspectiveOffCenterLH(left, right, bottom, top, nearPlane, farPlane);
            // Dividing by nearPlane makes a zero near plane produce an infinite scale; with
            // defaults, 1 / -10 gives -0.1.
            var scale = relativeToDistance / nearPlane; // larger focal length = less distortion = more tele / smaller angle fov, smaller focal length = wilder wide angle fov
            // Only the x and y scale terms are multiplied; the depth terms and the off-center
            // terms in row three keep their library values.
            m.M11 *= scale;
            m.M22 *= scale;
            return m;
        }

        /// <summary>
        /// input is a copy of the caller's matrix, so the caller's value is unchanged; passing 0
        /// for both removes any shift.
        /// </summary>
        [Metadata("flt.library.maths.transforms.lensshift", "LensShift", "Transform", Author = "Seldavik")]
        [Slicewise(false), Operator(false)]
        public static Matrix LensShift(Matrix input, float x, float y)
        {
            // Row three, columns one and two, hold the off-center shift of a projection; writing
            // them overrides any existing shift.
            input.M31 = x;
            input.M32 = y;
            return input;
        }

        #endregion



    }
}
