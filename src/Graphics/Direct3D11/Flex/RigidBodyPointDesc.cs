/*
 * Describes one rigid body point: its index, its rest position and its rest normal as a Vector4.
 */
using System;
namespace SeldaVik.Graphics.Direct3D11.Flex
{
    using SharpDX;

    public struct RigidBodyPointDesc
    {
        public int Index;
        public Vector3 RestPosition;
        public Vector4 RestNormal;
    }
}
