/*
 * Plain description of one rigid body: its pose, stiffness, threshold and creep settings, and its
 * point list, with identity orientation and AutoBuildLocals on by default.
 */
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
   public sealed class RigidBodyDesc
    {
        public Vector3 Position;
        public Quaternion Orientation = Quaternion.Identity;
        public float Stiffness;
        public float Threshold;
        public float Creep;

        public bool AutoBuildLocals = true;

        public StructList<RigidBodyPointDesc> Points = new StructList<RigidBodyPointDesc>();
    }
}
