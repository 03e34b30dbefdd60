/*
 * Turns node inputs into Direct3D 11 geometry and reads information back from existing geometry.
 * GeometricPrimitives3d copies each set of shape inputs into a descriptor from
 * SeldaVik.Core.Graphics.Geometry and passes it to the device's GeometryFactory. It keeps the
 * disposable resource of the last shape it built and releases it before building the next one.
 * GeometricPrimitivesNull forwards a vertex count, instance count and topology to
 * Geometry.NullVertex. GeometryInfo and GeometryInfoDevice take a Geometry that already exists and
 * return its subsets, bounding box, buffer read views or vertex and index counts, with a validity
 * flag or a zero when the input is null.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Holds one device and at most one live geometry resource. Every shape method takes the same
    /// three steps: release the previous resource, fill a descriptor from its inputs, then let the
    /// factory build the Geometry and write the new resource into the field. All shape methods
    /// share that field. Calling Box and then Sphere on the same instance therefore releases the
    /// box's resource before the sphere is built.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class GeometricPrimitives3d : IDisposable
    {
        /// <summary>
        /// Supplies the GeometryFactory used by every shape method; the constructor ensures it is
        /// not null.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Disposable resource that the factory returns through its out parameter for the most
        /// recently built shape; it is null before the first build and after Dispose.
        /// </summary>
        private IDisposable geometry;

        public GeometricPrimitives3d(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Rejecting null here lets every shape method dereference
            // graphicsDevice.GeometryFactory without a check.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");  
            this.graphicsDevice = graphicsDevice;

        }

        [Metadata("flt.library.graphics.direct3d11.primitives.box", "Box", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Box
        (
            [Default(1f)]
            SharpDX.Vector3 size,
            bool buildTangents = false
        )
        {
            // Must run before the factory call because the out argument overwrites the field;
            // without it the last reference to the previous resource would be lost without being
            // disposed.
            Dispose();

            var box = new Box(size);
            // buildTangents is not part of the descriptor, so it goes to the factory as a separate
            // argument; every other shape method does the same.
            return graphicsDevice.GeometryFactory.CreateBox(box, buildTangents, out geometry);
        }

        //bottom above/below top
        [Metadata("flt.library.graphics.direct3d11.primitives.parallelogram", "Parallelogram", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Parallelogram
        (
            [Default(1f)]
            SharpDX.Vector3 size,
            SharpDX.Vector3 bottomShift,
            SharpDX.Vector3 topShift,
            [Default(1f)]
            SharpDX.Vector3 bottomScale,
            [Default(1f)]
            SharpDX.Vector3 topScale,
            bool buildTangents = false
        )
        {
            Dispose();

            // size goes to the constructor, while each end gets its own shift and scale through
            // the initializer, so the bottom and top can be moved and scaled independently.
            var parallelogram = new Parallelogram(size) { BottomShift = bottomShift, TopShift = topShift, TopScale = topScale, BottomScale = bottomScale };
            return graphicsDevice.GeometryFactory.CreateParallelogram(parallelogram, buildTangents, out geometry);
        }

        //top is top
        [Metadata("flt.library.graphics.direct3d11.primitives.cylinder", "Cylinder", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Cylinder
        (
            float radius1 = 0.5f,
            float radius2 = 0.5f,
            float length = 1.0f,
            float cycles = 1,
            bool caps = true,
            int resolutionX = 16,
            int resolutionY = 2,
            bool center = true,
            float offset = 0,
            Axis axis = Axis.Y,
            bool buildTangents = false

        )
        {
            Dispose();

            // Ten of the eleven inputs are copied one-to-one into properties of the same name;
            // only buildTangents stays out of the descriptor.
            var cylinder = new Cylinder()
            {
                Axis = axis,
                Cycles = cycles,
                Caps = caps,
                Center = center,
                Length = length,
                Offset = offset,
                Radius1 = radius1,
                Radius2 = radius2,
                ResolutionX = resolutionX,
                ResolutionY = resolutionY
            };
            return graphicsDevice.GeometryFactory.CreateCylinder(cylinder, buildTangents, out geometry);
        }

        //axis pointing the same way as radial and height inputs
        [Metadata("flt.library.graphics.direct3d11.primitives.cylinderlattice", "CylinderLattice", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry CylinderLattice
        (
            float radius = 0.5f,
            float length = 1,
            bool caps = true,
            int resolution = 16,
            int count = 2,
            bool center = true,
            float offset = 0,
            float start = 0f,
            float repeatStep = 1f,
            Axis axis = Axis.Y,
            bool buildTangents = false

        )
        {
            Dispose();
            // All ten inputs other than buildTangents map one-to-one onto descriptor properties;
            // Count, Start and RepeatStep have no counterpart in the plain Cylinder method.
            var lattice = new CylinderLattice()
            {
                Axis = axis,
                Caps = caps,
                Center = center,
                Length = length,
                Offset = offset,
                Radius = radius,
                Resolution = resolution,
                Count = count,
                RepeatStep = repeatStep,
                Start = start

            };
            return graphicsDevice.GeometryFactory.CreateCylinderLattice(lattice, buildTangents, out geometry);
        }

        //extruded in z (up axis)
        [Metadata("flt.library.graphics.direct3d11.primitives.extrudeddisc", "ExtrudedDisc", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry ExtrudedDisc
        (
            [Default(1f)]
            float cycles,
            float innerRadius,
            float phase,
            [Default(0.5f)]
            float extrude,
            [Default(32)]
            int resolution,
            bool flatTexture,
            bool buildTangents = false

        )
        {
            Dispose();

            // flatTexture is stored under the property name Flat; all other inputs keep their
            // names.
            var disc = new DiscZ() { Cycles = cycles, Flat = flatTexture, InnerRadius = innerRadius, Phase = phase, Resolution = resolution, Extrude = extrude };
            return graphicsDevice.GeometryFactory.CreateDiscZ(disc, buildTangents, out geometry);
        }

        //extruded in z (up axis)
        [Metadata("flt.library.graphics.direct3d11.primitives.extrudedroundedrectangle", "ExtrudedRoundedRectangle", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry RoundedRectangle
        (
           Vector2 innerRadius,
           float outerRadius = 1,
           int cornerResolution = 8,
           bool enableCenter = true,
           float depth = 1f,
           float depthOffset = 0f,
           bool buildTangents = false
        )
        {
            Dispose();

            // The method is named RoundedRectangle but is registered as ExtrudedRoundedRectangle.
            // innerRadius is a Vector2, unlike the scalar outerRadius, and both are passed through
            // unchanged.
            var roundRectangle = new RoundRectangleZ() { CornerResolution = cornerResolution, EnableCenter = enableCenter, InnerRadius = innerRadius, OuterRadius = outerRadius, Depth = depth, DepthOffset = depthOffset };
            return graphicsDevice.GeometryFactory.CreateRoundedRectangleZ(roundRectangle, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.icosphere", "IcoSphere", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry IcoSphere
        (
            [Default(0.5f)]
            float radius,

            int subDivisionIterations = 1,
            bool buildTangents = false
        )
        {
            Dispose();

            // subDivisionIterations is stored as Subdivisions; with the default of 1 the factory
            // receives a single subdivision step.
            var icoSphere = new IcoSphere() { Radius = radius, Subdivisions = subDivisionIterations };
            return graphicsDevice.GeometryFactory.CreateIcoSphere(icoSphere, buildTangents, out geometry);
        }

        /// <summary>
        /// Tetrahedron, Octahedron, Icosahedron and Dodecahedron follow the same pattern. They
        /// differ only in the descriptor type and factory method, and each takes nothing but a
        /// Vector3 size.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.primitives.tetrahedron", "Tetrahedron", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Tetrahedron
        (
            [Default(1f)]
            SharpDX.Vector3 size,

            bool buildTangents = false
        )
        {
            Dispose();

            var tetrahedron = new Tetrahedron() { Size = size };
            return graphicsDevice.GeometryFactory.CreateTetrahedron(tetrahedron, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.octahedron", "Octahedron", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Octahedron
        (
            [Default(1f)]
            SharpDX.Vector3 size,

            bool buildTangents = false
        )
        {
            Dispose();

            var octahedron = new Octahedron() { Size = size };
            return graphicsDevice.GeometryFactory.CreateOctahedron(octahedron, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.icosahedron", "Icosahedron", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Icosahedron
        (
            [Default(1f)]
            SharpDX.Vector3 size,

            bool buildTangents = false
        )
        {
            Dispose();

            var icosahedron = new Icosahedron() { Size = size };
            return graphicsDevice.GeometryFactory.CreateIcosahedron(icosahedron, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.dodecahedron", "Dodecahedron", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Dodecahedron
        (
            [Default(1f)]
            SharpDX.Vector3 size,

            bool buildTangents = false
        )
        {
            Dispose();

            var dodecahedron = new Dodecahedron() { Size = size };
            return graphicsDevice.GeometryFactory.CreateDodecahedron(dodecahedron, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.pyramid", "Pyramid", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Pyramid
        (
            [Default(1f)]
            float baseRadius,
            float height = 1,
            bool buildTangents = false
        )
        {
            Dispose();

            // Unlike the platonic solids, the pyramid is sized by a scalar base radius and a
            // height instead of a Vector3.
            var pyramid = new Pyramid() { BaseRadius = baseRadius, Height = height };
            return graphicsDevice.GeometryFactory.CreatePyramid(pyramid, buildTangents, out geometry);
        }

        //top of sphere is top
        [Metadata("flt.library.graphics.direct3d11.primitives.sphere", "Sphere", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry Sphere
        (
            [Default(0.5f)]
            float radius,
            float cyclesX = 1,
            float cyclesY = 1,
            int resolutionX = 16,
            int resolutionY = 16,
            bool buildTangents = false

        )
        {
            Dispose();

            // All five sphere inputs are copied directly; the defaults give a 16 by 16 resolution
            // with one cycle on each axis.
            var sphere = new Sphere()
            {
                Radius = radius,
                CyclesX = cyclesX,
                CyclesY = cyclesY,
                ResolutionX = resolutionX,
                ResolutionY = resolutionY
            };
            return graphicsDevice.GeometryFactory.CreateSphere(sphere, buildTangents, out geometry);
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.triangle", "Triangle", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), IfAnyChanged]
        public Geometry MakeTriangle
        (
           Vector3 p1,
           Vector3 p2,
           Vector3 p3,
           bool buildTangents = false
        )
        {
            Dispose();

            // The namespace-qualified name makes Triangle resolve to the geometry descriptor type;
            // the three corner points are stored in the same order in which they are passed.
            var triangle = new Core.Graphics.Geometry.Triangle() { P1 = p1, P2 = p2, P3 = p3 };
            return graphicsDevice.GeometryFactory.CreateTriangle(triangle, buildTangents, out geometry);
        }


        /// <summary>
        /// Releases the current resource and clears the field. A second call, or a call before any
        /// shape was built, does nothing. The instance stays usable afterwards, because every shape
        /// method begins with this same call.
        /// </summary>
        public void Dispose()
        {
            if (geometry != null)
            {
                geometry.Dispose();
                geometry = null;
            }
        }
    }

    /// <summary>
    /// Keeps no geometry field and does not implement IDisposable, so this class never releases the
    /// Geometry that NullPoint returns.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class GeometricPrimitivesNull
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public GeometricPrimitivesNull(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");  
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.primitives.nullpoint", "NullVertex", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public Geometry NullPoint
        (
            int vertexCount = 1,
            int instanceCount = 1,
            PrimitiveTopology topology = PrimitiveTopology.PointList
        )
        {
            // Passes all three inputs straight through; the defaults request one vertex, one
            // instance and a PointList topology.
            return SeldaVik.Graphics.Direct3D11.Geometry.NullVertex(graphicsDevice, vertexCount, instanceCount, topology);
        }
    }

    /// <summary>
    /// Stateless helpers that only read from a Geometry passed in and never create or dispose
    /// resources.
    /// </summary>
    [FunctionLibrary("Geom info")]
    [ComVisible(false)]
    public static class GeometryInfo
    {
        [Metadata("flt.library.graphics.direct3d11.geometry.assignsubset", "AssignSubset", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public static Geometry AssignSubset(Geometry geometry, int subsetIndex)
        {
            // subsetIndex reaches GetSubset unchanged, with no range check here.
            return geometry.GetSubset(subsetIndex);
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.splitsubset", "SplitSubsets", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public static void SplitSubsets(Geometry geometry, ref Spread<Geometry> geometries)
        {
            // A geometry with several subsets is split into one slice per subset; for example, a
            // SubsetCount of 3 resizes the spread to 3 slices holding subsets 0, 1 and 2.
            if (geometry.SubsetCount > 1)
            {
                geometries.SliceCount = geometry.SubsetCount;
                for (int i = 0; i < geometry.SubsetCount; i++)
                {
                    geometries[i] = geometry.GetSubset(i);
                }
            }
            else
            {
                // With zero or one subset the spread gets a single slice holding the original
                // geometry, so the output always has at least one slice.
                geometries.SliceCount = 1;
                geometries[0] = geometry;
            }
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.boundingbox.get", "BoundingBox", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public static BoundingBox GetBoundingBox(Geometry geometry, out bool isValid)
        {
            // BoundingBox is nullable here. A null geometry and a geometry without a box both
            // produce isValid false and a default-constructed box.
            if (geometry != null && geometry.BoundingBox != null)
            {
                isValid = true;
                return geometry.BoundingBox.Value;
            }
            else
            {
                isValid = false;
                return new BoundingBox();
            }
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.readview.get", "BufferReadView", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public static void GetBuffer(Geometry geometry, out RawBufferReadView output, out bool isValid, string name = "POSITION")
        {
            if (geometry != null)
            {
                // name selects the buffer and defaults to the POSITION vertex semantic. isValid
                // comes from TryGetReadView, so output should only be used when it is true.
                isValid = geometry.TryGetReadView(name, out output);
            }
            else
            {
                isValid = false;
                // For a null geometry, output is set to null alongside isValid false, so callers
                // can rely on the flag alone.
                output = null;
            }
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.indexreadview.get", "IndexBufferReadView", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]

        public static void GetIndexBuffer(Geometry geometry, out SeldaVik.Graphics.Direct3D11.RawBufferReadView output, out bool isValid)
        {

            if (geometry != null)
            {
                // Same contract as GetBuffer, but for the index buffer; no name is needed.
                isValid = geometry.TryGetIndexBufferReadView(out output);
            }
            else
            {
                isValid = false;
                output = null;
            }
        }
    }

    /// <summary>
    /// Needs the device because both counts are read through its GraphicsContext and cannot be
    /// taken from the Geometry alone.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class GeometryInfoDevice
    {
        private Direct3D11GraphicsDevice device;

        public GeometryInfoDevice(Direct3D11GraphicsDevice device)
        {
            this.device = device;
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.vertexcount.get", "VertexCount", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public void GetVertexCount(Geometry geometry, out int count)
        {
            if (geometry != null)
            {
                // The count comes from ReadVertexCountDebug, which is called with the device's
                // immediate graphics context.
                count = geometry.ReadVertexCountDebug(device.GraphicsContext);
            }
            else
            {
                // A null geometry reports 0, the same value an empty geometry could report, so 0
                // does not tell the two cases apart.
                count = 0;
            }
        }

        [Metadata("flt.library.graphics.direct3d11.geometry.indexcount.get", "IndexCount", "Geometry", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false), Slicewise(false)]
        public void GetIndexCount(Geometry geometry, out int count)
        {
            if (geometry != null)
            {
                // Reads the index count through the same graphics context as GetVertexCount, with
                // the same zero result for null input.
                count = geometry.ReadIndexCountDebug(device.GraphicsContext);
            }
            else
            {
                count = 0;
            }
        }
    }
}
