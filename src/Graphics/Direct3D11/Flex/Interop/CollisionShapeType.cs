/*
 * Six shape kinds numbered 0 to 5, all within the range of CollisionShapeFlags.TypeMask.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum CollisionShapeType
    {
        Sphere,
        Capsule,
        Box,
        ConvexMesh,
        TriangleMesh,
        DistanceField
    }
}
