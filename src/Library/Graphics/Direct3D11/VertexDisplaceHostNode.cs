/*
 * Runs a user-supplied vertex displacement compute pass as a graph node. The constructor builds a
 * VertexDisplaceHost around the DisplaceVertex compute shader. The two DataSink setters forward a
 * displace function and an operator function straight to that host. This sets the host's title and
 * stores the enabled flag and parents, then returns Apply. Apply runs the host's pass and then the
 * parent modifiers, or only the parents when disabled.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;
using ComputeShader = SharpDX.Direct3D11.ComputeShader;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class VertexDisplaceHostNode : IDisposable
    {

        Direct3D11GraphicsDevice graphicsDevice;
        IShaderPartsAssembler partsAssembler;

        /// <summary>
        /// Owned by this node: it receives the title and both functions, and Dispose releases it.
        /// </summary>
        VertexDisplaceHost vertexHost ;

        bool enabled;
        Spread<GeometryModifierDelegate> parentModifiers;


        public VertexDisplaceHostNode(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider, FileSystemProvider fsp) {

            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.partsAssembler = partsAssembler;

            vertexHost = new VertexDisplaceHost(this.graphicsDevice, partsAssembler, uniqueIdProvider,
                                                 new ShaderDescriptor(@"/hosts/modifiers/vertex/DisplaceVertex.fx",
                                                                      ShaderByteCodeType.ComputeShader, "CS"));
        }

        /// <summary>
        /// Write-only, so each value is stored only on the host and is read back from there.
        /// </summary>
        [DataSink]
        public DisplaceFunction DisplaceFunction { set { vertexHost.DisplaceFunction = value; } }

        [DataSink]
        public OperatorFunction OperatorFunction { set { vertexHost.OperatorFunction = value; } }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.displacevertex", "VertexDisplace", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Title] string title,
            [Default(true)]   bool enabled,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            // The title goes straight to the host, while enabled and parents stay in this node for
            // Apply.
            vertexHost.Title = title;
            this.enabled = enabled;
            this.parentModifiers = parentModifiers;

            return Apply;

        }




        void Apply(GeometryModifierContext modifierContext) {

            // When disabled, only the parent modifiers run.
            if (enabled==false) { parentModifiers.ApplyAll(modifierContext); return; }

            // The displacement pass runs before the parent modifiers, so the parents work on the
            // already displaced geometry.
            vertexHost.Apply(modifierContext);

            parentModifiers.ApplyAll(modifierContext);

        }

        public void Dispose() {

            // The host is released through SafeDispose by reference.
            Utilities.SafeDispose(ref vertexHost);

        }

    }


}
