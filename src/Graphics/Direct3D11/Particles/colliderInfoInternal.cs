using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// struct containing collision information
    /// </summary>
    public struct colliderInfoInternal
    {
        /// <summary>
        /// Field order defines the memory layout, so reordering changes what shader code reads.
        /// </summary>
        public float distanceToCollider;
        public Vector3 colliderNormal;
        public float colliderRestitution;
    }
}
