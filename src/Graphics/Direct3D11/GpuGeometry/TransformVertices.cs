/*
 * Transforms the store's vertex positions in place by matrix in one compute pass. Apply copies the
 * matrix into a constant buffer at slot 0, binds the count buffer at read slot 0 and the position
 * write view at write slot 0, and dispatches once per vertex. It then detaches both views and runs
 * the parent modifiers with the same context.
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
    /// Multiplies every vertex position by matrix in place. Normals are not bound, so this pass
    /// leaves them unchanged.
    /// </summary>
    public class TransformVertices : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice = null;
        TransformVertexShaders shaders;
        DynamicConstantBuffer cbuffer = null;

        public bool Enabled = false;
        /// <summary>
        /// Copied into the constant buffer on every Apply, so changes made between calls apply on
        /// the next one.
        /// </summary>
        public Matrix matrix;

        public Spread<GeometryModifierDelegate> parentModifiers;

        public void Dispose()
        {
            Utilities.SafeDispose(ref cbuffer);
        }

        public TransformVertices(Direct3D11GraphicsDevice graphicsDevice, TransformVertexShaders shaders)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            // Sized to hold exactly one Matrix, the only value Apply writes.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
        }


        public void Apply(GeometryModifierContext modifierContext)
        {
            // A disabled instance returns before the traversal, so its parent modifiers do not run
            // either.
            if (!Enabled)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write settings to constant buffer
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.matrix);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            
            // transform
            graphicsContext.SetComputeState(shaders.CS());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 0);
            
            modifierContext.DispatchPerVertex();
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Compute);
            // Detaching before the traversal releases the position buffer, so a parent modifier
            // can bind it again, for example as a read view.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }
    }
}
