/*
 * Turns each primitive's parameters into a descriptor and pairs it with a matching builder and a
 * transform matrix. No vertices are produced when these methods run. Each returns a deferred
 * CustomBuilder, and geometry appears only when a caller invokes its Construct with vertex and
 * triangle callbacks. CustomBuilder then hands the descriptor to the inner builder, routing every
 * vertex through its own callback. That callback applies the matrix to position and normal before
 * forwarding them, while triangle indices pass straight through untouched.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Holds no fields, so every call creates a fresh descriptor and builder pair, and separately
    /// returned builders never share geometry state.
    /// </summary>
    [SeldaVik.Runtime.Attributes.ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Generators3d
    {
        [Metadata("flt.library.graphics.builders.primitives.box", "Box", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Box([Default(1f)] Vector3 size, Matrix transform)
        {
            // The size vector goes directly into the Box constructor; the inner builder emits
            // local-space vertices that CustomBuilder transforms later.
            return new CustomBuilder<Box>(new Box(size), new BoxBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.cylinder", "Cylinder", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Cylinder([Order(100)] Matrix transform, float radius1 = 0.5f, float radius2 = 0.5f, float length = 1f, float cycles = 1, bool caps = true, int resolutionX = 16, int resolutionY = 2, bool center = true, float offset = 0.0f, Axis axis = Axis.Y)
        {
            // Every parameter is copied onto the descriptor, so omitted arguments fall back to the
            // signature defaults, e.g. radii 0.5, length 1, a 16 by 2 resolution, caps on,
            // centred, along Y.
            var d = new SeldaVik.Core.Graphics.Geometry.Cylinder()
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
                ResolutionY = resolutionY,
            };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Cylinder>(d, new CylinderBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.extrudeddisc", "ExtrudedDisc", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder ExtrudedDisc([Order(100)] Matrix transform, [Default(1f)] float cycles, [Default(1f)] float innerRadius, float outerRadius, float phase, [Default(0.5f)] float extrude, [Default(32)] int resolution, bool flatTexture, Axis axis = Axis.Y)
        {
            // Unlike Disc, this descriptor also carries OuterRadius, Extrude and Axis; flatTexture
            // is stored as Flat.
            var b = new DiscZ()
            {
                Cycles = cycles,
                Flat = flatTexture,
                InnerRadius = innerRadius,
                Phase = phase,
                Resolution = resolution,
                Extrude = extrude,
                Axis = axis,
                OuterRadius = outerRadius,
            };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.DiscZ>(b, new DiscZBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.disc", "Disc", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Disc([Order(100)] Matrix transform, [Default(1f)] float cycles, float innerRadius, float phase, [Default(32)] int resolution, bool flatTexture)
        {
            // Only cycles, inner radius, phase, resolution and the flat-texture flag reach the
            // descriptor; there is no outer radius, extrusion or axis here.
            SeldaVik.Core.Graphics.Geometry.Disc d = new SeldaVik.Core.Graphics.Geometry.Disc()
            {
                Cycles = cycles,
                Flat = flatTexture,
                InnerRadius = innerRadius,
                Phase = phase,
                Resolution = resolution,
            };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Disc>(d, new DiscBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.icosphere", "IcoSphere", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder IcoSphere([Default(0.5f)] float radius, [Default(1)] int subDivisionIterations, Matrix transform)
        {
            // subDivisionIterations is stored as Subdivisions, and the radius defaults to 0.5 when
            // the host supplies its default.
            var b = new IcoSphere()
            {
                    Radius = radius,
                    Subdivisions = subDivisionIterations,
            };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.IcoSphere>(b, new IcoSphereBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.tetrahedron", "Tetrahedron", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Tetrahedron([Default(1f)] Vector3 size, Matrix transform)
        {
            // The platonic solids below follow one pattern, where only Size is set on the
            // descriptor and each gets its own matching builder type.
            var b = new SeldaVik.Core.Graphics.Geometry.Tetrahedron() { Size = size };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Tetrahedron>(b, new TetrahedronBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.octahedron", "Octahedron", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Octahedron([Default(1f)] Vector3 size, Matrix transform)
        {
            var b = new SeldaVik.Core.Graphics.Geometry.Octahedron() { Size = size };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Octahedron>(b, new OctahedronBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.icosahedron", "Icosahedron", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Icosahedron([Default(1f)] Vector3 size, Matrix transform)
        {
            var b = new SeldaVik.Core.Graphics.Geometry.Icosahedron() { Size = size };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Icosahedron>(b, new IcosahedronBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.dodecahedron", "Dodecahedron", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Dodecahedron([Default(1f)] Vector3 size, Matrix transform)
        {
            var b = new SeldaVik.Core.Graphics.Geometry.Dodecahedron() { Size = size };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Dodecahedron>(b, new DodecahedronBuilder(), transform);
        }

        [Metadata("flt.library.graphics.builders.primitives.sphere", "Sphere", "Generator", SubCategory = "Geometry", Author = "daldetro", Help = "")]
        [Operator(false)]
        [Slicewise(false)]
        public IGeometryBuilder Sphere([Order(100)] Matrix transform, [Default(0.5f)] float radius, float cyclesX = 1, float cyclesY = 1, int resolutionX = 16, int resolutionY = 16)
        {
            // Mirrors the quad Sphere generator's descriptor setup, but builds triangles through
            // SphereBuilder and applies a transform.
            SeldaVik.Core.Graphics.Geometry.Sphere sphere = new SeldaVik.Core.Graphics.Geometry.Sphere()
            {
                Radius = radius,
                CyclesX = cyclesX,
                CyclesY = cyclesY,
                ResolutionX = resolutionX,
                ResolutionY = resolutionY
            };
            return new CustomBuilder<SeldaVik.Core.Graphics.Geometry.Sphere>(sphere, new SphereBuilder(), transform);
        }

        /// <summary>
        /// Wraps a typed inner builder as the untyped IGeometryBuilder, capturing descriptor and
        /// matrix at creation so Construct needs only the output callbacks.
        /// </summary>
        class CustomBuilder<T> : IGeometryBuilder where T : SeldaVik.Core.Graphics.Geometry.PrimitiveDescriptorBase
        {
            private T descriptor;
            private readonly IGeometryBuilder<T> innerBuilder;
            Matrix transform;
            /// <summary>
            /// Set at the start of each Construct and read by AppendVertexInner, so it must be
            /// assigned before the inner builder starts emitting vertices.
            /// </summary>
            Action<Vector3, Vector3, Vector2> appendVertexAction;

            public CustomBuilder(T descriptor, IGeometryBuilder<T> builder, Matrix transform)
            {
                this.descriptor = descriptor;
                this.innerBuilder = builder;
                this.transform = transform;
            }

            /// <summary>
            /// Stores the caller's vertex callback, then substitutes AppendVertexInner so every
            /// emitted vertex is transformed first; appendTriangle is passed on unchanged, so
            /// indices stay valid.
            /// </summary>
            public void Construct(Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
            {
                appendVertexAction = appendVertex;
                this.innerBuilder.Construct(descriptor, AppendVertexInner, appendTriangle);
            }

            private void AppendVertexInner(Vector3 position, Vector3 normal, Vector2 uv)
            {
                // TransformCoordinate includes the translation row and divides by w, e.g. an
                // identity matrix with translation (0, 2, 0) moves (1, 0, 0) to (1, 2, 0).
                position = Vector3.TransformCoordinate(position, transform);
                // TransformNormal uses only the upper 3x3 part, so translation does not affect
                // normals; the result is not renormalized, so a scaling matrix changes normal
                // length.
                normal = Vector3.TransformNormal(normal, transform);
                appendVertexAction(position, normal, uv);
            }
        }
    }
}
