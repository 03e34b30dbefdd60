/*
 * Wraps the positions and normals in the geometry store onto a sphere in place, using one compute
 * pass that takes radius from a one-float constant buffer at slot 0. Apply binds the count buffer
 * at read slot 0 and the position and normal write views at slots 0 and 1, dispatches once per
 * vertex, detaches them and then runs the parent modifiers with the same context. When Enabled is
 * false, Apply returns before that traversal, so the parent modifiers are skipped too.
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
	/// Runs the lat-long kernel, which rewrites both position and normal using radius. It is meant
	/// for flat layouts that are wrapped onto a sphere.
	/// </summary>
	public class LatLongToSphere : IDisposable
	{
        Direct3D11GraphicsDevice graphicsDevice = null;
        TransformVertexShaders shaders;
        DynamicConstantBuffer cbuffer = null;

        public bool Enabled = false; 
        /// <summary>
        /// Copied into the constant buffer on every Apply, so a change takes effect on the next
        /// call.
        /// </summary>
        public float radius;

        /// <summary>
        /// Run after this pass has detached its views, so they see the wrapped positions and
        /// normals.
        /// </summary>
        public Spread<GeometryModifierDelegate> parentModifiers;

        public LatLongToSphere(Direct3D11GraphicsDevice graphicsDevice, TransformVertexShaders shaders)
		{
            // shaders is not checked here, so a null shader collection only fails later, when
            // Apply calls CS_LatLong.
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            // Sized for one float, which matches the single radius value that Apply writes.
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
		}


        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!Enabled)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write settings to constant buffer
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.radius);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);

            // transform
            graphicsContext.SetComputeState(shaders.CS_LatLong());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 0);
            // Normals go to write slot 1, alongside positions in slot 0. Both slots are detached
            // after the dispatch.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView, 1);
            
            modifierContext.DispatchPerVertex();
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }

        public void Dispose()
        {
            // Only the constant buffer made in the constructor is disposed; the shader collection
            // passed in is left alone.
            Utilities.SafeDispose(ref cbuffer);
        }
    }
}
