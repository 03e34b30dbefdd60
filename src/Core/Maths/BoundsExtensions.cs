using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BoundsExtensions
    {
        /// <summary>
        /// Maps the unit cube centred on the origin onto the box, then scales, rotates (pitch, yaw,
        /// roll in degrees) and translates it.
        /// </summary>
        public static Matrix ApplyTransform(this BoundingBox box, ref Vector3 translate, ref Vector3 scale, ref Vector3 rotate)
        {
            var r = Matrix.RotationYawPitchRoll(rotate.Y * ConstsF.DegreesToRadians, rotate.X * ConstsF.DegreesToRadians, rotate.Z * ConstsF.DegreesToRadians);
            return Matrix.Scaling(box.Size()) * Matrix.Translation((box.Maximum + box.Minimum) * 0.5f)
                * Matrix.Scaling(scale) * r * Matrix.Translation(translate);
        }

        public static Matrix TransformPose(this BoundingBox box, ref Pose pose)
        {
            return box.ApplyTransform(ref pose.Position, ref pose.Scale, ref pose.Rotation);
        }

        /// <summary>
        /// Maps world points into the posed box, running from 0 to 1 across it.
        /// </summary>
        public static Matrix TransformPoseUv(this BoundingBox box, ref Pose pose)
        {
            Matrix transform = box.TransformPose(ref pose);
            transform.Invert();
            return transform * Matrix.Translation(0.5f, 0.5f, 0.5f);
        }

        /// <summary>
        /// Maps the unit sphere onto the sphere.
        /// </summary>
        public static Matrix AsMatrix(this BoundingSphere sphere)
        {
            return Matrix.Scaling(sphere.Radius) * Matrix.Translation(sphere.Center);
        }
    }
}
