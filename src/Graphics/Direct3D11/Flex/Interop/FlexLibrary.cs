/*
 * Wraps the native library handle in a struct that converts implicitly to and from IntPtr, and
 * builds collision geometry values for shapes. CollisionGeometry lays all six shape structs over
 * one another at offset zero, so a value holds one shape at a time and writing one member
 * overwrites the bytes the others read. Nothing in the struct records which shape was written.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    // FlexLibrary struct
    public struct FlexLibrary
    {
        public IntPtr Handle;

        /// <summary>
        /// Lets a FlexLibrary be passed directly to the imports that take an IntPtr library.
        /// </summary>
        public static implicit operator IntPtr(FlexLibrary library)
        {
            return library.Handle;
        }

        /// <summary>
        /// No check is made, so a zero pointer gives a FlexLibrary whose Handle is zero.
        /// </summary>
        public static implicit operator FlexLibrary(IntPtr pointer)
        {
            return new FlexLibrary { Handle = pointer };
        }
    }

    // Collision Geometry
    [StructLayout(LayoutKind.Explicit)]
    public struct CollisionGeometry
    {
        [FieldOffset(0)]
        public SphereGeometry sphere;
        [FieldOffset(0)]
        public CapsuleGeometry capsule;
        [FieldOffset(0)]
        public BoxGeometry box;
        [FieldOffset(0)]
        public ConvexMeshGeometry convexMesh;
        [FieldOffset(0)]
        public TriangleMeshGeometry triMesh;
        [FieldOffset(0)]
        public SdfGeometry sdf;

        public static CollisionGeometry Sphere(float radius)
        {
            // Starting from the default value zeroes every overlapping byte before this shape's
            // own fields are set.
            var ret = new CollisionGeometry();

            ret.sphere.radius = radius;

            return ret;
        }

        public static CollisionGeometry Capsule(float radius, float halfHeight)
        {
            var ret = new CollisionGeometry();

            ret.capsule.radius = radius;
            ret.capsule.halfHeight = halfHeight;

            return ret;
        }

        public static CollisionGeometry Box(Vector3 size)
        {
            var ret = new CollisionGeometry();

            // The argument goes into halfExtents without halving, so passing (1,1,1) gives half
            // extents of 1 on each axis.
            ret.box.halfExtents = size;

            return ret;
        }

        public static CollisionGeometry ConvexMesh(ConvexMeshId id, Vector3 scale)
        {
            var ret = new CollisionGeometry();

            ret.convexMesh.id = id;
            ret.convexMesh.scale = scale;

            return ret;
        }

        public static CollisionGeometry TriMesh(TriangleMeshId id, Vector3 scale)
        {
            var ret = new CollisionGeometry();

            ret.triMesh.id = id;
            ret.triMesh.scale = scale;

            return ret;
        }

        public static CollisionGeometry DistanceField(DistanceFieldId id, Vector3 scale)
        {
            var ret = new CollisionGeometry();

            ret.sdf.id = id;
            ret.sdf.scale = scale;

            return ret;
        }
    }
}
