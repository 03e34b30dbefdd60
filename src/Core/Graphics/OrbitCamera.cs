using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Core.Graphics
{
    public class OrbitCamera
    {
        /// <summary>
        /// Pitch, yaw and roll start at 0 and are radians, as they go straight to
        /// RotationYawPitchRoll; FieldOfView starts at 0.
        /// </summary>
        public OrbitCamera()
        {
            Target = Vector3.Zero;
            Distance = 15;
        }

        public Vector3 Target { get; set; }
        public float Pitch { get; set; }
        public float Yaw { get; set; }
        public float Roll { get; set; }
        public float Distance { get; set; }
        public float FieldOfView { get; set; }

        [Ignore]
        public Matrix Transform
        {
            get
            {
                var translate = Matrix.Translation(0, 0, Distance);
                var rotate = Matrix.RotationYawPitchRoll(Yaw, Pitch, Roll);
                // With row vectors, the leftmost matrix applies first: move the target to the
                // origin, undo the rotation, then push out by Distance along Z.
                return Matrix.Translation(-Target) * Matrix.Invert(rotate) * translate;
            }
        }

        public void UpdateTarget(Vector3 amount) 
        {
            var rotate = Matrix.RotationYawPitchRoll(Yaw, Pitch, Roll);
            amount = amount * Distance; // the pan amount changes depending on how close up we are..
            // Turns the pan from view space into world space, so panning follows the current orbit
            // angles.
            amount = Vector3.TransformCoordinate(amount, Matrix.Invert(rotate)); 
            Target += amount; 
        }
    }
}
