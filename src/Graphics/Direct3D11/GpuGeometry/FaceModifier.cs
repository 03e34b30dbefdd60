/*
 * Binds a geometry buffer set to a compute shader supplied by the caller, runs that shader once
 * per face, then unbinds everything and lets the geometry data finish the pass. The count, index
 * and generation buffers always go to read slots 0–2. What else is bound depends on
 * ReadOnlyVertex. When it is true, positions and normals are read from slots 10 and 11, and three
 * write slots are bound. When it is false, six write slots are bound, starting with the vertex and
 * face accumulators. The shader passed in must declare registers that match the layout chosen.
 */
namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    using Direct3D11;
    using System.IO;

    public class FaceModifier
    {
        /// <summary>
        /// Read registers for positions and normals in read-only mode, placed away from the common
        /// inputs in slots 0–2.
        /// </summary>
        const int PositionReadSlot = 10;
        const int NormalReadSlot = 11;
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Controls which layout Apply binds, so it must agree with the shader passed to Apply.
        /// </summary>
        public bool ReadOnlyVertex;
        public FaceModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Binds resources directly on modifierContext.GraphicsContext and dispatches immediately,
        /// with nothing queued.
        /// </summary>
        public void Apply(GeometryModifierContext modifierContext, ComputeShaderResource computeShader)
        {
            var geometryData = modifierContext.geometryData;
            modifierContext.GraphicsContext.SetComputeState(computeShader);

            // Common Inputs
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.ReadGenerationBufferView, 2, ResourceBindingStageFlags.Compute);

            // Stream Out
            if (ReadOnlyVertex)
            {
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, PositionReadSlot, ResourceBindingStageFlags.Compute);
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferReadView(geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView, NormalReadSlot, ResourceBindingStageFlags.Compute);

                // In read-only mode only the face accumulator is written; vertex positions and
                // normals stay read-only inputs.
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.faceAccumulator, 0, 0);

                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.WriteIndexBufferView, 1);
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.WriteGenerationBufferView, 2);
            }
            else
            {
                // Without read-only vertices the write slots are, in order: vertex accumulator,
                // face accumulator, position, normal, index, generation.
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.vertexAccumulator, 0, 0);                
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.faceAccumulator, 1, 0);

                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView, 2);
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView, 3);

                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.WriteIndexBufferView, 4);
                modifierContext.GraphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.WriteGenerationBufferView, 5);
            }

            // The dispatch must come after all views are attached.
            modifierContext.DispatchPerFace(true);

        
            // Cleanup
            modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(2);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(3);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(4);
            modifierContext.GraphicsContext.ResourceBindings.DetachComputeResourceWriteView(5);
            // Slots 10 and 11 were bound only in read-only mode, so they are detached only then.
            if (ReadOnlyVertex)
            {
                modifierContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(PositionReadSlot, 2, ResourceBindingStageFlags.Compute);
            }
            // Runs last, after every view has been detached from the compute stage.
            modifierContext.geometryData.UpdatePostDispatch(modifierContext.GraphicsContext, true);
        }
    }
}
