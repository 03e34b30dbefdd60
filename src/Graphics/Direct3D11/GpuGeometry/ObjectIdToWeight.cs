/*
 * Writes a weight per vertex or per face from each element's object id into the weight buffer
 * picked by WeightSlot. Apply chooses the face pass when PerFace is set and the vertex pass
 * otherwise, and both passes do nothing while Enabled is false. A pass uploads amount to a
 * one-float constant buffer. It binds the object id attribute and objectWeightBuffer as inputs and
 * the weight target as compute write view 0, then dispatches and unbinds. Finally it runs
 * parentModifiers on the same context. The constructor creates the constant buffer and Dispose
 * releases it.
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
    public class ObjectIdToWeight : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice = null;
        ObjectIdWeightShaders shaders;
        /// <summary>
        /// Sized for a single float and refilled with amount on every pass, so changing amount
        /// between calls needs no other step.
        /// </summary>
        DynamicConstantBuffer cbuffer = null;

        public bool Enabled = false;
        public float amount;
        public int WeightSlot = 0;
        /// <summary>
        /// Holds the per-object weights the shader reads. It is bound at read slot 2 in the vertex
        /// pass and at slot 3 in the face pass, so it must be set before an enabled Apply.
        /// </summary>
        public StructuredBufferReadView objectWeightBuffer = null;
        public bool PerFace = false;

        /// <summary>
        /// Applied after this modifier's own dispatch, so modifiers in it run after the weights are
        /// written.
        /// </summary>
        public Spread<GeometryModifierDelegate> parentModifiers;

        public ObjectIdToWeight(Direct3D11GraphicsDevice graphicsDevice, ObjectIdWeightShaders shaders)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = shaders;
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref cbuffer);
        }

        public void ApplyVertex(GeometryModifierContext modifierContext)
        {
            if (!Enabled)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write settings to constant buffer
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.amount);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);

            graphicsContext.SetComputeState(shaders.CS_Vertex());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.GetVertexBuffer(GeometryVertexAttribute.ObjectId).ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.objectWeightBuffer, 2, ResourceBindingStageFlags.Compute);
            // Output goes to the per-vertex weight buffer of WeightSlot.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexWeightBuffer(WeightSlot).WriteView, 0);
            
            modifierContext.DispatchPerVertex();
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            // Read slots 0 to 2 and the write view are released before parentModifiers run,
            // because Direct3D 11 does not keep one resource bound for reading and writing at
            // once.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }

        public void ApplyFace(GeometryModifierContext modifierContext)
        {
            if (!Enabled)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            // write settings to constant buffer
            graphicsContext.WriteConstantBuffer(this.cbuffer, ref this.amount);
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);

            graphicsContext.SetComputeState(shaders.CS_Face());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            // The face pass adds the index buffer at slot 1. This shifts the object id attribute
            // to slot 2 and objectWeightBuffer to slot 3 compared with the vertex pass.
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute);
            
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.GetVertexBuffer(GeometryVertexAttribute.ObjectId).ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.objectWeightBuffer, 3, ResourceBindingStageFlags.Compute);
            
            // note: index/vertex weight depper on write view
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetIndexWeightWriteView(WeightSlot), 0);
            
            // Dispatches over faces rather than vertices and writes through the index weight view
            // of WeightSlot.
            modifierContext.DispatchPerFace(false);
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }

        /// <summary>
        /// PerFace is read at call time, so toggling it switches the target between vertex weights
        /// and index weights.
        /// </summary>
        public void Apply(GeometryModifierContext modifierContext)
        {
            if (PerFace)
                ApplyFace(modifierContext);
            else
                ApplyVertex(modifierContext);
        }
        
    }
}
