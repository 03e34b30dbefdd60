/*
 * Exposes quaternion maths as node functions, each registered by its attributes and each a thin
 * wrapper over SharpDX Quaternion, Matrix or Vector3 calls. No state is shared and no call order
 * is needed; each node maps its inputs straight to its outputs. The nodes that take or give angles
 * convert between the degrees used on pins and the radians used by SharpDX. Matrix nodes turn a
 * quaternion into a pure rotation matrix, with no translation.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    /// <summary>
    /// Node library of quaternion helpers. Every quaternion input defaults to (0,0,0,1), the
    /// identity rotation, so an unconnected pin rotates nothing.
    /// </summary>
    [ComVisible(false)]
    [FunctionLibrary("Quaternions")]
    public static class Quaternions
    {
        /// <summary>
        /// Components are stored as given, with no normalizing. Join(0,0,0) yields the identity
        /// through the default w of 1, but Join(1,0,0) has length sqrt(2) and needs Normalize
        /// before it is a rotation.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.join", "Quaternion", "Join", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Join(float x, float y, float z, float w = 1f)
        {
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Returns the raw components, so it undoes Join exactly; an unconnected input splits into
        /// 0,0,0,1.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.split", "Quaternion", "Split", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static void Split([Default(0f, 0f, 0f, 1f)] Quaternion input, out float x, out float y, out float z, out float w)
        {
            x=input.X;
            y=input.Y;
            z=input.Z;
            w=input.W;
        }


        /// <summary>
        /// Sums the four component products. Two identity inputs give 1; for unit quaternions a
        /// result near 1 or -1 means nearly the same orientation, since q and -q rotate alike.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.dotproduct", "DotProduct", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static float DotProduct([Default(0f, 0f, 0f, 1f)] Quaternion left, [Default(0f, 0f, 0f, 1f)] Quaternion right)
        {
            return Quaternion.Dot(left, right);
        }


        /// <summary>
        /// Quaternion products do not commute, so swapping the pins generally gives a different
        /// rotation. An unconnected pin is the identity and passes the other input through
        /// unchanged.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.multiply", "*", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Multiply([Default(0f, 0f, 0f, 1f)] Quaternion left, [Default(0f, 0f, 0f, 1f)] Quaternion right)
        {
            return left*right;
        }

        /// <summary>
        /// For a unit quaternion the result matches Conjugate; for other lengths it is also scaled,
        /// which Conjugate does not do.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.invert", "Invert", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Invert([Default(0f, 0f, 0f, 1f)] Quaternion input)
        {
            return Quaternion.Invert(input);
        }

        /// <summary>
        /// Negates X, Y and Z and keeps W, so (0,0,0.7071,0.7071) becomes (0,0,-0.7071,0.7071), the
        /// opposite turn about the same axis.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.conjugate", "Conjugate", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Conjugate([Default(0f, 0f, 0f, 1f)] Quaternion input)
        {
            return Quaternion.Conjugate(input);
        }

        /// <summary>
        /// A valid rotation has length 1, as the default identity does.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.length", "Length", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static float Length([Default(0f, 0f, 0f, 1f)] Quaternion input)
        {
            return input.Length();
        }

        /// <summary>
        /// Skips the square root, which is enough when only comparing against 1 or another squared
        /// length.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.lengthsquared", "LengthSquared", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static float LengthSquared([Default(0f, 0f, 0f, 1f)] Quaternion input)
        {
            return input.LengthSquared();
        }

        /// <summary>
        /// Divides every component by the length, e.g. (0,0,0,2) becomes (0,0,0,1).
        /// </summary>
        [Metadata("flt.library.maths.quaternion.normalize", "Normalize", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Normalize([Default(0f, 0f, 0f, 1f)] Quaternion input)
        {
            return Quaternion.Normalize(input);
        }

        /// <summary>
        /// Amount 0 returns start and 1 returns end; the value is passed on without clamping.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.slerp", "Slerp", "Quaternion", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion Slerp([Default(0f, 0f, 0f, 1f)] Quaternion start, [Default(0f, 0f, 0f, 1f)] Quaternion end, float amount)
        {
            return Quaternion.Slerp(start, end, amount);
        }

        /// <summary>
        /// Builds the rotation of a left-handed camera at eye looking at target. Only the direction
        /// from eye to target matters for the rotation.
        /// </summary>
        [Metadata("flt.library.maths.transforms.lookatlhvquaternion", "LookAtLH", "Quaternion", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion LookAtVector([Default(0f, 0f, -1f)] Vector3 eye, Vector3 target, [Default(0f, 1f, 0f)]Vector3 up)
        {
            // With the defaults, eye (0,0,-1) and a zero target give the direction (0,0,1), toward
            // the origin, with +Y as up.
            return Quaternion.LookAtLH(eye, target, up);
        }


        /// <summary>
        /// Takes a view direction rather than a target point, so no eye position is needed.
        /// </summary>
        [Metadata("flt.library.maths.transforms.looktolhvquaternion", "LookToLH", "Quaternion", SubCategory = "Vector", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion LookToVector([Default(0f, 0f, -1f)] Vector3 direction, [Default(0f, 1f, 0f)] Vector3 up)
        {
            // The default direction (0,0,-1) and up +Y are handed to SharpDX unchanged.
            return Quaternion.RotationLookAtLH(direction, up);
        }

        [Metadata("flt.library.maths.quaternion.transformquat", "*", "Quaternion", SubCategory = "Transform", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix RotateTransform([Name("Transform In")] Matrix m,[Default(0f, 0f, 0f, 1f)] Quaternion quaternion)
        {
            // The quaternion becomes a rotation matrix with no translation, so an identity
            // quaternion returns m unchanged.
            var RotationQuaternion= Matrix.RotationQuaternion(quaternion);
            // SharpDX matrices act on row vectors, so the left operand is applied first. Swapping
            // the operands would rotate the already transformed result around the world origin
            // instead.
            return RotationQuaternion*m ;
        }

        [Metadata("flt.library.maths.quaternion.transformquatpoint", "ApplyTransform", "Quaternion", SubCategory = "Point", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Vector3 RotateTransformPoint([Default(0f, 0f, 0f, 1f)] Quaternion quaternion, Vector3 point)
        {
            // Rotates the point about the origin with no translation; a unit quaternion keeps the
            // point's distance from the origin.
            return Vector3.Transform(point,quaternion) ;
        }


        /// <summary>
        /// The angle is in degrees, because the node inputs use degrees.
        /// </summary>
        [Metadata("flt.library.maths.quaternion.axisanglequaternion", "AxisAngle", "Quaternion", SubCategory = "Set", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion AxisAngleSet([Default(0f, 1f, 0f)] Vector3 axis, float angle)
        {
            // 0.0174533 is pi/180, which converts degrees to radians. For example, 90 * 0.0174533
            // = 1.5708 rad.
            return Quaternion.RotationAxis(axis, angle * ConstsF.DegreesToRadians);
        }

        [Metadata("flt.library.maths.quaternion.axisanglequaternionget", "AxisAngle", "Quaternion", SubCategory = "Get", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static void AxisAngleGet([Default(0f, 0f,0f,1f)]  Quaternion input, out Vector3 axis, out float angle)
        {
            // The axis is taken from the X, Y and Z part, and SharpDX gives the angle in radians,
            // hence the scaling below.
            axis = input.Axis;
            // 57.2958 is 180/pi, which converts radians to degrees. For example, 1.5708 rad *
            // 57.2958 = 90.
            angle = input.Angle * ConstsF.RadiansToDegrees;
        }


        [Metadata("flt.library.maths.quaternion.quaterniontomatrix", "ToMatrix", "Quaternion", SubCategory = "Transform", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Matrix ToMatrix([Default(0f, 0f, 0f, 1f)] Quaternion quaternion)
        {
            // The same conversion RotateTransform uses, returned alone instead of combined with
            // another matrix.
            return Matrix.RotationQuaternion(quaternion);
        }

        [Metadata("flt.library.maths.quaternion.eulerquaternionset", "YawPitchRoll", "Quaternion", SubCategory = "Set", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static Quaternion EulerSet(float Pitch, float Yaw, float Roll)
        {
            // The pins are ordered Pitch, Yaw, Roll but SharpDX takes yaw first, so the arguments
            // are reordered. Pitch 90 with the others 0 becomes RotationYawPitchRoll(0, 1.5708,
            // 0); passing them in pin order would turn about the wrong axes.
            return Quaternion.RotationYawPitchRoll(Yaw * ConstsF.DegreesToRadians, Pitch * ConstsF.DegreesToRadians, Roll * ConstsF.DegreesToRadians);
        }
        [Metadata("flt.library.maths.quaternion.eulerquaternionget", "YawPitchRoll", "Quaternion", SubCategory = "Get", Author = "Seldavik")]
        [Operator(false)]
        [Slicewise(false)]
        public static void EulerGet(Quaternion input, out float Pitch, out float Yaw, out float Roll)
        {
            var euler = MathUtils.ToEuler(input);
            // Scales all three components from radians to degrees in one step.
            euler = euler * ConstsF.RadiansToDegrees;
            // X, Y and Z are read out as Pitch, Yaw and Roll, the same names as EulerSet's inputs.
            Pitch = euler.X;
            Yaw = euler.Y;
            Roll = euler.Z;
        }






    }
}
