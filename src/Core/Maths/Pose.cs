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
                this.Rotation.Y * 0.0174533f,
                this.Rotation.X * 0.0174533f,
                this.Rotation.Z * 0.0174533f);
            return Matrix.Scaling(this.Scale) * r * Matrix.Translation(this.Position);
        }
    }
}
