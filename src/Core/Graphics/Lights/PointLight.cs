using System;
using System.Linq;
using SharpDX;

namespace SeldaVik.Core.Graphics.Lights
{
    public struct PointLight
    {
        /// <summary>
        /// World position of this light.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Distance at which the light falloff is zero.
        /// </summary>
        public float AttenuationEnd;

        /// <summary>
        /// The color of this light.
        /// </summary>
        public Vector3 Color;

        /// <summary>
        /// The factor between [0, 1] that describes how much ambient occlusion is applied on the light.
        /// </summary>
        public float AmbientOcclusionFactor;

        public bool InFrustum(ref BoundingFrustum frustum)
        {
            // The attenuation radius is the cull volume; a light touching the frustum is kept.
            BoundingSphere sphere = new BoundingSphere(Position, AttenuationEnd);
            ContainmentType test = frustum.Contains(ref sphere);
            return test == ContainmentType.Intersects || test == ContainmentType.Contains;
        }
    }
}
