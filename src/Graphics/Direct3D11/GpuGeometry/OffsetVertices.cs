/*
 * Moves the store's vertex positions in place in a compute pass that reads a buffer of offsets.
 * Apply writes the offset buffer's element count into a one-uint constant buffer at slot 0, binds
 * the offsets at read slot 50 and the count buffer at read slot 0, and writes positions through
 * write slot 0. It then dispatches once per vertex, detaches each slot it bound and runs the
 * parent modifiers with the same context.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Moves each vertex position using a per-element offset buffer, with the element count passed
    /// in a constant buffer.
    /// </summary>
    public class OffsetVertices : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice = null;
        OffsetVertexShaders shaders;
        DynamicConstantBuffer cbuffer = null;

        public bool Enabled = false;
        /// <summary>
        /// This must be set before Apply runs, because Apply reads ElementCount from it without a
        /// null check.
        /// </summary>
        public StructuredBufferReadView OffsetBuffer = null;

        /// <summary>
        /// Applied only after every slot used by this pass has been detached.
        /// </summary>
        public Spread<GeometryModifierDelegate> parentModifiers;

        public OffsetVertices(Direct3D11GraphicsDevice graphicsDevice, OffsetVertexShaders shaders)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            // Sized for a single uint, which matches the offsetCount value written in Apply.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<uint>();
        }


        public void Dispose()
        {
            Utilities.SafeDispose(ref cbuffer);
        }


        public void Apply(GeometryModifierContext modifierContext)
        {
            // Returning here also skips the parent modifiers, because the traversal happens only
            // at the end of Apply.
            if (!Enabled) return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write settings to constant buffer
            uint offsetCount = (uint)this.OffsetBuffer.ElementCount;
            // The count is read again on every call, so an OffsetBuffer that is resized or
            // replaced is picked up on the next Apply.
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref offsetCount);

            // attach data
            graphicsContext.ResourceBindings.AttachBufferReadView(this.OffsetBuffer, 50, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);


            // transform
            graphicsContext.SetComputeState(shaders.CS());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 0);
            
            modifierContext.DispatchPerVertex();
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(50, 1, ResourceBindingStageFlags.Compute);
            // Slot 0 gets its own detach because slot 50 lies far outside it; a single range
            // starting at 0 would have to cover 51 slots.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }
    }
}
