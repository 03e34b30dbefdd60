/*
 * Static graph nodes that each build a new CollisionObject around a fresh shape. The object starts
 * at rest, because its constructor sets the previous pose equal to the given one.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex.Colliders
{
    [FunctionLibrary("Flex Colliders")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class SimpleColliderNodes
    {
        [Metadata("flt.library.graphics.direct3d11.particles.flex.spherecollider", "SphereCollider", "Flex",
              SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static CollisionObject SphereCollider(Vector3 position, float radius, out Matrix transform)
        {
            // SharpDX multiplies row vectors, so scaling is applied before translation. Example:
            // with radius 2 at (1, 0, 0), the unit point (1, 0, 0) becomes (2, 0, 0) and then (3,
            // 0, 0).
            transform = Matrix.Scaling(radius)*Matrix.Translation(position);
            var sphere = new SphereShape(radius);
            // A sphere needs no orientation, so the identity rotation is used.
            return new CollisionObject(sphere, position, Quaternion.Identity);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.boxcollider", "BoxCollider", "Flex",
              SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static CollisionObject BoxCollider(Vector3 position, Vector3 size, Quaternion orientation)
        {
            var box = new BoxShape(size);
            return new CollisionObject(box, position, orientation);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.capsulecollider", "CapsuleCollider", "Flex",
              SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public static CollisionObject CapsuleCollider(float radius, float halfHeight,
                                                      Vector3 position, Vector3 size, Quaternion orientation)
        {
            // The capsule's extent comes from radius and halfHeight.
            var capsule = new CapsuleShape(radius, halfHeight);
            return new CollisionObject(capsule, position, orientation);
        }
    }
}
