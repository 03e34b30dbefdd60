/*
 * Describes rigid colliders for a Flex solver and packs them into native host buffers. Each
 * CollisionObject pairs an ICollisionShape with a current pose, the pose before it, and eight
 * on/off collision channels. CollisionObjectsHostContainer keeps a bounded list of these objects.
 * It writes one entry per object into six parallel host buffers and hands those buffers, with the
 * object count, to NvFlexSetShapes. The shape classes rebuild their CollisionGeometry on every
 * read. ConvexMesh, TriangleMesh and DistanceField each own a native resource that the mesh and
 * field shapes refer to by id. Pose, list and shape-field changes reach the solver only after
 * UpdateHostBuffers runs, which SendToSolver does by default.
 */
using System;
using System.Linq;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;
using SharpDX;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Lifetime;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Eight collision switches, all on by default; Phase turns them into a bit mask with channel i
    /// at bit 24 + i.
    /// </summary>
    public class CollisionChannels
    {
        /// <summary>
        /// Fixed length of 8; each ChannelN property indexes it directly, with no other bounds
        /// handling.
        /// </summary>
        bool[] channels = new bool[8];

        public CollisionChannels()
        {
            for (int i = 0; i < 8; i++)
                channels[i] = true;
        }

        [Core.Attributes.Name( "Collision Channel 0" )]
        public bool Channel0
        {
            get { return channels[0]; }
            set { channels[0] = value; }
        }

        [Core.Attributes.Name("Collision Channel 1")]
        public bool Channel1
        {
            get { return channels[1]; }
            set { channels[1] = value; }
        }

        [Core.Attributes.Name("Collision Channel 2")]
        public bool Channel2
        {
            get { return channels[2]; }
            set { channels[2] = value; }
        }

        [Core.Attributes.Name("Collision Channel 3")]
        public bool Channel3
        {
            get { return channels[3]; }
            set { channels[3] = value; }
        }

        [Core.Attributes.Name("Collision Channel 4")]
        public bool Channel4
        {
            get { return channels[4]; }
            set { channels[4] = value; }
        }

        [Core.Attributes.Name("Collision Channel 5")]
        public bool Channel5
        {
            get { return channels[5]; }
            set { channels[5] = value; }
        }

        [Core.Attributes.Name("Collision Channel 6")]
        public bool Channel6
        {
            get { return channels[6]; }
            set { channels[6] = value; }
        }

        [Core.Attributes.Name("Collision Channel 7")]
        public bool Channel7
        {
            get { return channels[7]; }
            set { channels[7] = value; }
        }

        [Core.Attributes.Ignore]
        public int Phase
        {
            get {
                // Example: with only channels 0 and 2 on, the result is 0x01000000 | 0x04000000 =
                // 0x05000000. Channel 7 lands on bit 31, so with it on the int is negative, and
                // with all eight on it is 0xFF000000.
                int phase = 0;
                int bit = 1 << 24;

                for (int i = 0; i < 8; i++)
                {
                    if (channels[i])
                        phase |= bit;
                    // After the eighth pass, bit doubles past bit 31 and wraps to 0 in unchecked
                    // arithmetic; the wrapped value is never read.
                    bit *= 2;
                }
                return phase;
            }
        }
    }

    /// <summary>
    /// A shape placed in the world, keeping the pose from before the last UpdatePose next to the
    /// current one so the container can upload both.
    /// </summary>
    public class CollisionObject
    {
        ICollisionShape shape;
        Vector3 position;
        Vector3 previousPosition;
        Quaternion rotation;
        Quaternion previousRotation;
        /// <summary>
        /// Set by the constructor; Flags and UpdateHostBuffers read it, so assigning null through
        /// the property makes Flags throw NullReferenceException.
        /// </summary>
        CollisionChannels collisionChannels;

        public ICollisionShape Shape
        {
            get { return shape; }
        }

        public Vector3 Position
        {
            get { return position; }
        }

        public Quaternion Rotation
        {
            get { return rotation; }
        }

        public Vector3 PreviousPosition
        {
            get { return previousPosition; }
        }

        public Quaternion PreviousRotation
        {
            get { return previousRotation; }
        }

        public CollisionChannels CollisionChannels
        {
            get { return collisionChannels; }
            set { collisionChannels = value; }
        }

        /// <summary>
        /// Combines the shape type with the channel bits from CollisionChannels that the solver
        /// knows (bits 24 to 30).
        /// </summary>
        public CollisionShapeFlags Flags
        {
            get
            {
                // Example: with all channels on, Phase is 0xFF000000 and the mask keeps
                // 0x7F000000, so channel 7's bit 31 never reaches the flags; the shape type value
                // is ORed into the same int.
                return (CollisionShapeFlags)((int)shape.ShapeType | (collisionChannels.Phase & 0x7F000000));
            }
        }

        public CollisionObject(ICollisionShape shape, Vector3 position, Quaternion rotation)
        {
            // The shape is required because Flags and the container's upload both dereference it.
            if (shape == null)
                throw new ArgumentNullException("shape");
            this.shape = shape;
            this.position = position;
            this.rotation = rotation;
            // The previous pose starts equal to the current one, so the first upload shows the
            // object at rest rather than moving from a default pose.
            this.previousPosition = position;
            this.previousRotation = rotation;
            collisionChannels = new CollisionChannels();
        }

        public void UpdatePose(Vector3 newPosition, Quaternion newRotation)
        {
            // The current pose must be copied into the previous slots before it is overwritten.
            // Calling this more than once between uploads drops the intermediate poses, so the
            // solver sees only the last two.
            this.previousRotation = this.rotation;
            this.previousPosition = this.position;
            this.position = newPosition;
            this.rotation = newRotation;
        }
    }
    /// <summary>
    /// A fixed-capacity set of collision objects with six native host buffers sized to that
    /// capacity; an object's position in the list is its index in every buffer.
    /// </summary>
    public class CollisionObjectsHostContainer : IDisposable
    {
        int capacity;
        List<CollisionObject> collisionObjects;
        /// <summary>
        /// Owns all six buffers, so Dispose releases them together.
        /// </summary>
        DisposableGroup disposables = new DisposableGroup();

        FlexHostBuffer geometryBuffer;
        FlexHostBuffer positionBuffer;
        FlexHostBuffer rotationBuffer;
        FlexHostBuffer previousPositionBuffer;
        FlexHostBuffer previousRotationBuffer;
        FlexHostBuffer flagsBuffer;

        public CollisionObjectsHostContainer(FlexLibrary library, int capacity)
        {
            this.capacity = capacity;
            this.collisionObjects = new List<CollisionObject>(capacity);
            // Each buffer holds capacity entries: geometry, Vector4 positions and rotations
            // (current and previous), and one int of flags per object.
            geometryBuffer = FlexHostBuffer.Create<CollisionGeometry>(library, capacity).AddToDisposableGroup(disposables);
            positionBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            rotationBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            previousPositionBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            previousRotationBuffer = FlexHostBuffer.Create<Vector4>(library, capacity).AddToDisposableGroup(disposables);
            flagsBuffer = FlexHostBuffer.Create<int>(library, capacity).AddToDisposableGroup(disposables);
        }

        public void AddCollisionObject(CollisionObject collisionObject)
        {
            // The capacity check comes before the duplicate check, so re-adding an object that is
            // already present still throws when the list is full.
            if (collisionObjects.Count == capacity)
                throw new InvalidOperationException("Buffer is full");
            // Duplicates are ignored. CollisionObject keeps reference equality, so this is an
            // identity check and two objects with equal poses both count.
            if (!collisionObjects.Contains(collisionObject))
                collisionObjects.Add(collisionObject);
        }

        public void Clear()
        {
            // Only empties the list. The buffers keep their old contents, and the next
            // SendToSolver passes a count of 0.
            collisionObjects.Clear();
        }

        public void RemoveCollisionObject(CollisionObject collisionObject)
        {
            collisionObjects.Remove(collisionObject);
        }

        public bool Contains(CollisionObject collisionObject)
        {
            return collisionObjects.Contains(collisionObject);
        }

        public void SendToSolver(Solver solver, bool update = true)
        {
            if (update)
                UpdateHostBuffers();
            // The count is the list's current size. With update false, the buffers must already
            // hold entries for every object now in the list, or the solver reads slots written for
            // an older list.
            FlexImports.NvFlexSetShapes(
                solver.NativePointer,
                geometryBuffer.NativePointer,
                positionBuffer.NativePointer,
                rotationBuffer.NativePointer,
                previousPositionBuffer.NativePointer,
                previousRotationBuffer.NativePointer,
                flagsBuffer.NativePointer,
                collisionObjects.Count);
        }
        public void UpdateHostBuffers()
        {
            // All six buffers are mapped before writing and unmapped afterwards. Each object
            // writes its entry to every stream in the same pass, so index i means the same object
            // in all of them.
            var geometryStream = geometryBuffer.Map();
            var positionStream = positionBuffer.Map();
            var previousPositionStream = previousPositionBuffer.Map();
            var rotationStream = rotationBuffer.Map();
            var previousRotationStream = previousRotationBuffer.Map();
            var flagsStream = flagsBuffer.Map();
            // Only the first Count slots are written; slots from Count up to capacity keep
            // whatever they held before.
            for (int i = 0; i < collisionObjects.Count; i++)
            {
                var collisionObject = collisionObjects[i];
                geometryStream.Write(collisionObject.Shape.Geometry);
                positionStream.Write(collisionObject.Position);
                // w = 1 pads the Vector3 out to the Vector4 element the buffer was created with;
                // the previous position is padded the same way.
                positionStream.Write((float)1);
                previousPositionStream.Write(collisionObject.PreviousPosition);
                previousPositionStream.Write((float)1);
                // A quaternion is four floats, so it fills a Vector4 slot without padding.
                rotationStream.Write(collisionObject.Rotation);
                previousRotationStream.Write(collisionObject.PreviousRotation);
                flagsStream.Write((int)collisionObject.Flags);
            }

            geometryBuffer.Unmap();
            positionBuffer.Unmap();
            previousPositionBuffer.Unmap();
            rotationBuffer.Unmap();
            previousRotationBuffer.Unmap();
            flagsBuffer.Unmap();
        }

        public void Dispose()
        {
            disposables.Dispose();
        }
    }
    public partial class ConvexMesh : IDisposable
    {
        /// <summary>
        /// The native convex mesh is created in the constructor and lives until Dispose;
        /// ConvexMeshShape refers to it through Id.
        /// </summary>
        readonly FlexLibrary library;
        ConvexMeshId meshId;

        public FlexLibrary Library
        {
            get { return library; }
        }

        public ConvexMeshId Id
        {
            get { return meshId; }
        }

        public ConvexMesh(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            this.library = library;
            meshId = FlexImports.NvFlexCreateConvexMesh(this.library.LibraryPointer);
        }

        public void Update(Plane[] planes, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // The planes are copied into a temporary host buffer, which is disposed as soon as the
            // buffer-based update returns.
            using (var planeBuffer = FlexHostBuffer.CreateWithInitialData(library, planes))
                Update(planeBuffer, planes.Length, lowerBounds, upperBounds);
        }

        public void Dispose()
        {
            // Id 0 marks the mesh as destroyed, so a second Dispose does nothing.
            if (meshId.Id != 0)
            {
                FlexImports.NvFlexDestroyConvexMesh(library.LibraryPointer, meshId);
                meshId.Id = 0;
            }
        }
    }

    /// <summary>
    /// Owns one native distance field, created with the object and filled from a dimx × dimy × dimz
    /// grid of floats.
    /// </summary>
    public class DistanceField : IDisposable
    {
        readonly FlexLibrary library;
        DistanceFieldId id;

        public DistanceFieldId Id
        {
            get { return id; }
        }

        public FlexLibrary Library
        {
            get { return library; }
        }

        public DistanceField(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            this.library = library;
            id =  FlexImports.NvFlexCreateDistanceField(this.library.LibraryPointer);
        }

        public void Update(IFlexBuffer fieldBuffer, int dimx, int dimy, int dimz)
        {
            FlexImports.NvFlexUpdateDistanceField(library.LibraryPointer, id, dimx, dimy, dimz, fieldBuffer.NativePointer);
        }

        public void Update(float[] data, int dimx, int dimy, int dimz)
        {
            // Example: a 16 × 16 × 16 grid needs at least 4096 values. Longer arrays pass the
            // check; shorter ones throw before any native call.
            if (data.Length < dimx * dimy * dimz)
                throw new InvalidOperationException("data array is too small");
            // The temporary host buffer is disposed as soon as the buffer-based overload returns.
            using (var fieldBuffer = FlexHostBuffer.CreateWithInitialData(library, data))
                Update(fieldBuffer, dimx, dimy, dimz);
        }

        public void Dispose()
        {
            // Zeroing the id makes a repeated Dispose a no-op.
            if (id.Id != 0)
            {
                FlexImports.NvFlexDestroyDistanceField(library.LibraryPointer, id);
                id.Id = 0;
            }
        }
    }

    /// <summary>
    /// Geometry is rebuilt from the public field on every read, so a change to Radius takes effect
    /// at the next UpdateHostBuffers. The parameterless constructor leaves Radius at 0.
    /// </summary>
    public class SphereShape : ICollisionShape
    {
        public float Radius;

        public SphereShape() { }

        public SphereShape(float radius)
        {
            Radius = radius;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Sphere; }
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.Sphere(Radius); }
        }
    }

    /// <summary>
    /// Like SphereShape, the geometry is rebuilt from Radius and HalfHeight on each read.
    /// </summary>
    public class CapsuleShape : ICollisionShape
    {
        public float Radius;
        public float HalfHeight;

        public CapsuleShape(float Radius, float HalfHeight)
        {
            this.Radius = Radius;
            this.HalfHeight = HalfHeight;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Capsule; }
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.Capsule(Radius, HalfHeight); }
        }
    }

    /// <summary>
    /// The box geometry is built from Size each time it is read.
    /// </summary>
    public class BoxShape : ICollisionShape
    {
        public Vector3 Size;

        public BoxShape(Vector3 size)
        {
            Size = size;
        }

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.Box; }
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.Box(Size); }
        }
    }

    /// <summary>
    /// Holds a reference to the mesh, not a copy of its data; Geometry pairs the mesh's current Id
    /// with Size on every read.
    /// </summary>
    public class ConvexMeshShape : ICollisionShape
    {
        readonly ConvexMesh mesh;
        public Vector3 Size;

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.ConvexMesh; }
        }

        public ConvexMeshShape(ConvexMesh mesh, Vector3 size)
        {
            if (mesh == null)
                throw new ArgumentNullException("mesh");
            this.mesh = mesh;
            Size = size;
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.ConvexMesh(mesh.Id, Size); }
        }
    }

    /// <summary>
    /// Holds a reference to the triangle mesh; Geometry pairs its current Id with Size on every
    /// read.
    /// </summary>
    public class TriangleMeshShape : ICollisionShape
    {
        readonly TriangleMesh mesh;
        public Vector3 Size;

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.TriangleMesh; }
        }

        public TriangleMeshShape(TriangleMesh mesh, Vector3 size)
        {
            if (mesh == null)
                throw new ArgumentNullException("mesh");
            this.mesh = mesh;
            Size = size;
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.TriMesh(mesh.Id, Size); }
        }
    }

    /// <summary>
    /// Holds a reference to the distance field; Geometry pairs its current Id with Size on every
    /// read.
    /// </summary>
    public class DistanceFieldShape : ICollisionShape
    {
        readonly DistanceField field;
        public Vector3 Size;

        public CollisionShapeType ShapeType
        {
            get { return CollisionShapeType.DistanceField; }
        }

        public DistanceFieldShape(DistanceField field, Vector3 size)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            this.field = field;
            Size = size;
        }

        public CollisionGeometry Geometry
        {
            get { return CollisionGeometry.DistanceField(this.field.Id, Size); }
        }
    }
    /// <summary>
    /// Owns one native triangle mesh. The Update overloads fill it either from Flex buffers or from
    /// managed arrays copied into temporary host buffers.
    /// </summary>
    public class TriangleMesh : IDisposable
    {
        readonly FlexLibrary library;
        TriangleMeshId meshId;

        public FlexLibrary Library
        {
            get { return library; }
        }

        public TriangleMeshId Id
        {
            get { return meshId; }
        }

        /// <summary>
        /// The bounds the native mesh holds, as given to the last Update.
        /// </summary>
        public BoundingBox Bounds
        {
            // Queries the native mesh on every read, writing the two corners into stack locals
            // through pointers, so this code needs unsafe compilation enabled.
            get
            {
                Vector3 lower, upper;
                unsafe
                {
                    FlexImports.NvFlexGetTriangleMeshBounds(library.LibraryPointer, meshId, &lower, &upper);
                }
                return new BoundingBox(lower, upper);
            }
        }

        public TriangleMesh(FlexLibrary library)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            this.library = library;
            meshId = FlexImports.NvFlexCreateTriangleMesh(this.library.LibraryPointer);
        }

        public void Update(IFlexBuffer vertexBuffer, IFlexBuffer indexBuffer, int vertexCount, int triangleCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            FlexImports.NvFlexUpdateTriangleMesh(library.LibraryPointer, meshId, vertexBuffer.NativePointer, indexBuffer.NativePointer, vertexCount, triangleCount, ref lowerBounds, ref upperBounds);
        } 

        public void Update(Vector3[] vertices, int[] indices, int vertexCount, int indexCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // Every vertex is widened to a Vector4 with w = 1, including any past vertexCount,
            // though only vertexCount is passed to the buffer.
            var paddedVertices = vertices.Select(v => new Vector4(v, 1.0f)).ToArray();
            // The triangle count is indexCount / 3 with integer division: 36 indices give 12
            // triangles, and so would 37. Both temporary buffers are disposed after the update.
            using (var vertexBuffer = FlexHostBuffer.CreateWithInitialData(library, paddedVertices, vertexCount))
            using (var indexBuffer = FlexHostBuffer.CreateWithInitialData(library, indices, indexCount))
                Update(vertexBuffer, indexBuffer, vertexCount, indexCount / 3, lowerBounds, upperBounds);
        }

        public void Update(Vector4[] vertices, int[] indices, int vertexCount, int indexCount, Vector3 lowerBounds, Vector3 upperBounds)
        {
            // Vertices that are already four-wide are copied as they are, with no w value set
            // here.
            using (var vertexBuffer = FlexHostBuffer.CreateWithInitialData(library, vertices, vertexCount))
            using (var indexBuffer = FlexHostBuffer.CreateWithInitialData(library, indices, indexCount))
                Update(vertexBuffer, indexBuffer, vertexCount, indexCount / 3, lowerBounds, upperBounds);
        }

        public void Dispose()
        {
            // Zeroing the id makes a repeated Dispose a no-op.
            if (meshId.Id != 0)
            {
                FlexImports.NvFlexDestroyTriangleMesh(library.LibraryPointer, meshId);
                meshId.Id = 0;
            }
        }
    }
}
