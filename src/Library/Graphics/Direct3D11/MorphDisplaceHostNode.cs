/*
 * Runs a morph compute pass that moves the current geometry's vertices toward a target geometry's
 * positions. The constructor creates a two-float constant buffer and a VertexDisplaceHost built
 * from the MorphVertex compute shader. The DataSink setters forward the displace and operator
 * functions to that host. This stores the settings and returns Apply. Apply binds the constant
 * buffer and the target's POSITION view, runs the host, and then runs the parent modifiers.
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
using SharpDX;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    public class MorphDisplaceHostNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IShaderPartsAssembler partsAssembler;

        VertexDisplaceHost vertexHost ;

        /// <summary>
        /// A constant buffer sized for one Vector2. Apply fills it with the parameters field.
        /// </summary>
        DynamicConstantBuffer cbSettings;

        Geometry targetGeometry;

        /// <summary>
        /// X holds strength and Y holds offset. For example, the defaults of strength 1.0 and
        /// offset 0 are written as (1, 0).
        /// </summary>
        private Vector2 parameters;

        bool enabled;
        Spread<GeometryModifierDelegate> parentModifiers;

        public MorphDisplaceHostNode(Direct3D11GraphicsDevice graphicsDevice, IShaderPartsAssembler partsAssembler, IUniqueIdProvider uniqueIdProvider, FileSystemProvider fsp) {

            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.partsAssembler = partsAssembler;

            cbSettings = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            vertexHost = new VertexDisplaceHost(this.graphicsDevice, partsAssembler, uniqueIdProvider,
                                                 new ShaderDescriptor(@"/hosts/modifiers/vertex/MorphVertex.fx",
                                                                      ShaderByteCodeType.ComputeShader, "CS"));
        }

        [DataSink]
        public DisplaceFunction DisplaceFunction { set { vertexHost.DisplaceFunction = value; } }

        [DataSink]
        public OperatorFunction OperatorFunction { set { vertexHost.OperatorFunction = value; } }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.morphvertex", "VertexMorph", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro")]
        [Operator(false)]
        public GeometryModifierDelegate This(
            [Default(true)]   bool enabled,
            Geometry targetGeometry,
            [Default(1.0f)]   float strength,
            float offset,
            Spread<GeometryModifierDelegate> parentModifiers
            ) {

            this.enabled = enabled;
            this.targetGeometry = targetGeometry;
            this.parentModifiers = parentModifiers;

            // Only the local copy changes here; the GPU buffer is written in Apply, each time the
            // delegate runs.
            parameters.X = strength;
            parameters.Y = offset;

            return Apply;

        }


        void Apply(GeometryModifierContext modifierContext) {

            // When disabled, only the parent modifiers run.
            if (!enabled) { parentModifiers.ApplyAll(modifierContext); return; }

            RawBufferReadView targetView;

            // If the target is null or has no POSITION read view, the morph pass is skipped but
            // the parent modifiers below still run.
            if ((targetGeometry != null) && (targetGeometry.TryGetReadView("POSITION", out targetView))) {

                var context = modifierContext.GraphicsContext;

                // The buffer is bound to compute slot 0, and the same parameters are written on
                // every run, so later changes to strength or offset take effect on the next Apply.
                context.ResourceBindings.AttachConstantBuffer(cbSettings, 0, ResourceBindingStageFlags.Compute);
                context.WriteConstantBuffer(cbSettings, ref this.parameters);

                context.ResourceBindings.AttachBufferReadView(targetView, 1, ResourceBindingStageFlags.Compute); // the target shape

                // The host's compute pass runs while slot 0 holds the settings and slot 1 holds
                // the target positions.
                vertexHost.Apply(modifierContext);

                // Slot 1 is unbound after the pass so the target's view does not stay attached for
                // later compute work. Slot 0 is left bound.
                context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Compute);

            }

            // The parents run after this node's own pass, and they also run when the morph was
            // skipped.
            parentModifiers.ApplyAll(modifierContext);

        }
       

        public void Dispose() {

            SeldaVik.Core.Utilities.SafeDispose(ref vertexHost);
            SeldaVik.Core.Utilities.SafeDispose(ref cbSettings);

        }

    }


}
