/*
 * Exposes a collision shape's type and its geometry as read-only properties.
 */
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public interface ICollisionShape
    {
        CollisionShapeType ShapeType { get; }
        CollisionGeometry Geometry{get;}
    }
}
