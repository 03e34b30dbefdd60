/*
 * Builds Pose values, blends two poses and converts a pose to a Matrix. A Pose holds Position,
 * Scale and Rotation as Vector3 values. The blend functions interpolate each of these linearly and
 * independently, using either one shared amount or a separate amount per attribute.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using System.Linq;
using SharpDX;

namespace SeldaVik.Library.Maths
{
    [FunctionLibrary("Pose")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class Poses
    {
        /// <summary>
        /// Scale carries Default(1), whereas position and rotation have no default attribute.
        /// </summary>
        [Metadata("flt.library.maths.pose.set", "Pose", "Set", Author = "Seldavik", Help = "Creates an object pose")]
        [Operator(false)]
        public static Pose Set(Vector3 position, [Default(1)]Vector3 scale, Vector3 rotation)
        { 
            Pose a = new Pose(); 
            a.Position = position; 
            a.Scale = scale; 
            a.Rotation = rotation; 
            return a; 
        }

        [Metadata("flt.library.maths.pose.lerp1", "Lerp", "Pose", Author = "Seldavik", Help = "Creates an object pose")]
        [Operator(false)]
        public static Pose Lerp1(Pose pose1, Pose pose2, float amount)
        {
            Pose a = new Pose();
            a.Position = Vector3.Lerp(pose1.Position, pose2.Position, amount);
            a.Scale = Vector3.Lerp(pose1.Scale, pose2.Scale, amount);
            // Rotation is blended as three plain numbers, with no wrap-around: (0, 350, 0) to (0,
            // 10, 0) at 0.5 gives (0, 180, 0).
            a.Rotation = Vector3.Lerp(pose1.Rotation, pose2.Rotation, amount);
            return a;
        }

        /// <summary>
        /// Lerp1 is the case where all three amounts are equal. For example, positionAmount 1 with
        /// scaleAmount 0 takes pose2's position but keeps pose1's scale.
        /// </summary>
        [Metadata("flt.library.maths.pose.lerpattribute", "LerpAttribute", "Pose", Author = "Seldavik", Help = "Creates an object pose")]
        [Operator(false)]
        public static Pose LerpAttrib(Pose pose1, Pose pose2, float positionAmount, float scaleAmount, float rotationAmount)
        {
            Pose a = new Pose();
            a.Position = Vector3.Lerp(pose1.Position, pose2.Position, positionAmount);
            a.Scale = Vector3.Lerp(pose1.Scale, pose2.Scale, scaleAmount);
            a.Rotation = Vector3.Lerp(pose1.Rotation, pose2.Rotation, rotationAmount);
            return a;
        }

        [Metadata("flt.library.maths.pose.tomatrix", "ToMatrix", "Pose", Author = "Seldavik", Help = "Creates a matrix from a pose object")]
        [Operator(false)]
        public static Matrix ToMatrix(Pose pose)
        {
            // Pose.ToMatrix does the whole conversion from position, scale and rotation.
            return pose.ToMatrix();
        }
    }
}
