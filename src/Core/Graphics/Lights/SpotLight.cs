using System;
using System.Linq;
using SeldaVik.Core.Maths;
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public struct SpotLight
    {
        /// <summary>
        /// World position of this light.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Distance at which the light falloff is zero.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Gets the direction of this light
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// The fov of this light.
        /// </summary>
        public float Fov;

        /// <summary>
        /// The color of this light.
        /// </summary>
        public Vector3 Color;

        /// <summary>
        /// The fov decay of this light.
        /// </summary>
        public float FovDecay;

        /// <summary>
        /// factor in [0, 1] how much ambient occlusion should be applied on the light.
        /// </summary>
        public float AOFactor;

        /// <summary>
        /// Creates a view matrix for the light.
        /// </summary>
        public Matrix ViewLH
        {
            get
            {
                Vector3 up = Vector3.Up;
                float dot;

                // Direction is assumed to be a unit vector; otherwise the check against 1 never
                // triggers.
                Vector3.Dot(ref up, ref Direction, out dot);
                if (Math.Abs(dot) == 1)
                {
                    up = Vector3.Left;
                }
                Vector3 target = Position + Direction;
                Matrix result;
                Matrix.LookAtLH(ref Position, ref target, ref up, out result);
                return result;
            }
        }

        /// <summary>
        /// Creates a projection matrix for the light.
        /// </summary>
        public Matrix ProjectionLH(float near, float? far)
        {
            // Fov is already stored in radians, unlike Light.FieldOfView.
            float fov = Fov;
            float aspect = 1;
            float znear = near;
            float zfar = far == null ? Radius : far.Value;
            return Matrix.PerspectiveFovLH(fov, aspect, znear, zfar);
        }

        public bool InFrustum(ref BoundingFrustum frustum)
        {
            // Culls with the full radius sphere, ignoring the cone, so this is a conservative
            // test.
            BoundingSphere sphere = new BoundingSphere(Position, Radius);
            ContainmentType test = frustum.Contains(ref sphere);
            return test == ContainmentType.Intersects || test == ContainmentType.Contains;
        }

        public void Transform(ref Matrix transform)
        {
            Vector3.TransformCoordinate(ref Position, ref transform, out Position);
            // Keeps the position and direction transform consistent with LightCollector.Transform.
            Vector3.TransformNormal(ref Direction, ref transform, out Direction);
        }
    }
}
