using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
    /// <summary>
    /// Position, scale and rotation of an object; rotation holds pitch, yaw and roll in degrees.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct Pose
    {
        public Vector3 Position;
        public Vector3 Scale;
        public Vector3 Rotation;

        public static Pose Default
        {
            get { return new Pose() { Scale = Vector3.One }; }
        }

        /// <summary>
        /// Scale, then rotate, then translate.
        /// </summary>
        public Matrix ToMatrix()
        {
            var r = Matrix.RotationYawPitchRoll(
                this.Rotation.Y * ConstsF.DegreesToRadians,
                this.Rotation.X * ConstsF.DegreesToRadians,
                this.Rotation.Z * ConstsF.DegreesToRadians);
            return Matrix.Scaling(this.Scale) * r * Matrix.Translation(this.Position);
        }
    }
}
