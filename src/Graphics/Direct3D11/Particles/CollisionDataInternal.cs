/*
 * Sequential collision record of 32 bytes: a 4-byte flag, a 12-byte position, a 4-byte count, then
 * a 12-byte reflection vector.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CollisionDataInternal
    {
        public int hasCollided;
        public Vector3 collisionPosition;
        public uint collisionCount;
        public Vector3 collisionReflection;

    }
}
