/*
 * Owns all GPU state for a mesh built and changed by compute shaders. It holds the vertex buffers
 * and the read/write face buffers, plus a small raw buffer, readCountBuffer, whose fixed byte
 * offsets hold vertex and index counts and indirect dispatch arguments. Per-vertex and per-face
 * passes are indirect dispatches that read their group counts from that buffer. After a pass,
 * UpdatePostDispatch copies the accumulator counters into it and reruns the shader that rewrites
 * the dispatch arguments. It then swaps read and write data, so the next pass and the Geometry
 * used for drawing see the new result. Initialize picks a GPU or CPU path depending on where the
 * source counts live.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class GpuGeometryDataStore : IDisposable
    {
        /// <summary>
        /// Byte offsets into readCountBuffer. The vertex count is at 0, and the index count read by
        /// index views is at 16.
        /// </summary>
        public const Int32 VertexLocation = 0;
        public const Int32 IndexArgumentsLocation = 4 * 4;
        /// <summary>
        /// Indirect dispatch arguments for per-vertex passes start at 36 and for per-face passes at
        /// 48. Each region spans 12 bytes before the next field begins.
        /// </summary>
        public const Int32 DispatchVertexLocation = 36;
        public const Int32 DispatchIndexLocation = 48;
        public const Int32 FaceCountLocation = 60;
        /// <summary>
        /// Accumulator counters are copied to 64 (vertices) and 60 (faces), where
        /// GenerateDispatchCalls reads them.
        /// </summary>
        public const Int32 VertexAccumulatorLocation = 64;
        public const Int32 IndexAccumulatorLocation = 4;
        /// <summary>
        /// Also used as the byte size of readCountBuffer, which covers every offset above.
        /// </summary>
        public const Int32 ThreadGroupSize = 128;
             
        private GpuGeometryPrimitiveKind primitiveKind;
        private GpuGeometryDescription description;
        
        /// <summary>
        /// Bound as a shader view, as indirect arguments and as an unordered view at different
        /// times. It must not be bound for writing while a draw or dispatch reads it.
        /// </summary>
        public ReadWriteRawBuffer readCountBuffer;
        /// <summary>
        /// Only the counter-enabled write views are kept. CopyStructureCount copies their hidden
        /// counters into readCountBuffer.
        /// </summary>
        public StructuredBufferWriteView vertexAccumulator;
        public StructuredBufferWriteView faceAccumulator;

        private GeometryVertexData vertexData;
        private GeometryReadWriteData faceData;
        
        /// <summary>
        /// Built over ReadData and WriteData respectively and swapped together with them, so
        /// geometryRead always draws the current read side.
        /// </summary>
        private Geometry geometryRead;
        private Geometry geometryWrite;

        private BaseShaders baseShaders;

        /// <summary>
        /// Both dispatchers read their thread group counts from readCountBuffer, at
        /// DispatchVertexLocation and DispatchIndexLocation.
        /// </summary>
        public readonly Dispatcher vertexDispatcher;
        public readonly Dispatcher indexDispatcher;

        private GpuCounterGeometryInitializer gpuInitializer;

        public void Dispose ()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.readCountBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.vertexAccumulator);
            SeldaVik.Core.Utilities.SafeDispose(ref this.faceAccumulator);
            SeldaVik.Core.Utilities.SafeDispose(ref this.vertexData);
            SeldaVik.Core.Utilities.SafeDispose(ref this.faceData);
            SeldaVik.Core.Utilities.SafeDispose(ref this.gpuInitializer);
        }

        public GpuGeometryDescription Description { get { return this.description; } }

        public Geometry Geometry { get { return this.geometryRead; } }

        public RawBufferReadView ReadIndexBufferView { get { return faceData.ReadData.IndexBuffer.ReadView; } }
        public RawBufferReadView ReadGenerationBufferView { get { return faceData.ReadData.GenerationBuffer.ReadView; } }

        public RawBufferWriteView WriteIndexBufferView { get { return faceData.WriteData.IndexBuffer.WriteView; } }
        public RawBufferWriteView WriteGenerationBufferView { get { return faceData.WriteData.GenerationBuffer.WriteView; } }

        public ReadWriteRawBuffer ReadIndexBuffer { get { return this.faceData.ReadData.IndexBuffer; } }

        public Int32 IndexWeightChannelCount { get { return this.faceData.IndexWeightChannelCount; } }

        public RawBufferReadView GetIndexWeightReadView (Int32 channel) 
        {
            return faceData.GetWeightChannel(channel).ReadView;
        }
        public RawBufferWriteView GetIndexWeightWriteView (Int32 channel) 
        {
            return faceData.GetWeightChannel(channel).WriteView; 
        }
        
        public ReadWriteRawBuffer GetVertexBuffer (GeometryVertexAttribute attribute)
        {
            return this.vertexData.GetVertexBuffer(attribute);
        }

        public ReadWriteRawBuffer GetVertexWeightBuffer (Int32 slot)
        {
            return this.vertexData.GetVertexWeightBuffer(slot);
        }
        
        public GpuGeometryDataStore
            (
                Direct3D11GraphicsDevice graphicsDevice,
                GpuGeometryDescription description,
                BaseShaders baseShaders,
                GpuGeometryPrimitiveKind primitiveKind
            )
        {
            this.primitiveKind = primitiveKind;
            this.description = description;
            this.baseShaders = baseShaders;
            
            this.gpuInitializer = new GpuCounterGeometryInitializer(graphicsDevice);

            // Sized ThreadGroupSize (128) bytes, enough for every count and argument offset
            // declared above.
            this.readCountBuffer = new ReadWriteRawBuffer
                (
                    graphicsDevice.ResourceFactory.CreateWriteableRawBuffer
                        (
                            ThreadGroupSize,
                            new RawBufferBinding
                            (
                                RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument,
                                RawBufferWriteMode.UnorderedView
                            )
                        )
                );

            // A single 4-byte element is enough because the shader output used here is the view's
            // counter, not the element data.
            using (var acculumatorBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount: 1, elementSize: 4))
            {
                this.vertexAccumulator = acculumatorBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
            }

            using (var acculumatorBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(elementCount: 1, elementSize: 4))
            {
                this.faceAccumulator = acculumatorBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
            }

            this.vertexData = new GeometryVertexData(graphicsDevice, description);
            this.faceData = new GeometryReadWriteData(graphicsDevice, description, this.primitiveKind);

            VertexLayoutPreset layout = VertexLayoutPreset.Position3_Normal3;
            if (description.EnableTexCoord)
            {
                if (description.EnableTangentFrame)
                {
                    layout = VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array;
                }
                else
                {
                    layout = VertexLayoutPreset.Position3_Normal3_UV2;
                }
            }
            // Object id takes precedence over any texcoord layout chosen above, while
            // GetVertexViews still adds texcoord views after the object id.
            if (description.EnableObjectId)
            {
                layout = VertexLayoutPreset.Position3_Normal3_ObjectID;
            }
            var geometryLayout = GeometryLayout.AsPreset(layout, VertexLayoutPacking.Array);

            var bindingId = graphicsDevice.GeometryBindingCache.GetBindingId(geometryLayout);

            var vertexViews = vertexData.GetVertexViews(readCountBuffer);
            IndexBufferReadView readIndexView;
            IndexBufferReadView writeIndexView;
            // Quad meshes draw from the triangulated buffer, so both Geometry objects share one
            // triangle index view, and drawing is correct only after Triangulate has filled it.
            if (this.primitiveKind == GpuGeometryPrimitiveKind.Quad)
            {
                var triIndexView = new IndexBufferReadView
                {
                    Buffer = (SharpDX.Direct3D11.Buffer)faceData.TriangleFaceBuffer.Buffer,
                    FirstIndexLocation = 0,
                    IndicesView = new IndexCounterView 
                    {
                        DispatchBuffer = (SharpDX.Direct3D11.Buffer)readCountBuffer.Buffer,
                        IsInGpuBuffer = true,
                        IndexCountLocation = IndexArgumentsLocation
                    },
                    LargeIndexFormat = true,
                    ShaderReadView = faceData.TriangleFaceBuffer.ReadView
                };
                // The read and write geometry are identical here, so swapping them has no effect
                // for quads.
                readIndexView = writeIndexView = triIndexView;
            }
            else
            {
                // Triangle meshes draw straight from each side's own index buffer, with the count
                // read at IndexArgumentsLocation.
                readIndexView = faceData.ReadData.GetIndexView(readCountBuffer);
                writeIndexView = faceData.WriteData.GetIndexView(readCountBuffer);
            }

            this.geometryRead = new Geometry 
                        (
                            SharpDX.Direct3D.PrimitiveTopology.TriangleList,
                            geometryLayout, 
                            bindingId,
                            readIndexView,
                            null,
                            vertexViews
                        );
            this.geometryWrite = new Geometry
                        (
                            SharpDX.Direct3D.PrimitiveTopology.TriangleList,
                            geometryLayout, 
                            bindingId,
                            writeIndexView,
                            null,
                            vertexViews
                        );

            // Both dispatchers point into the same readCountBuffer, so they follow whatever
            // UpdateDispatchCalls last wrote.
            this.vertexDispatcher = new Dispatcher((SharpDX.Direct3D11.Buffer)readCountBuffer.Buffer, DispatchVertexLocation);
            this.indexDispatcher = new Dispatcher((SharpDX.Direct3D11.Buffer)readCountBuffer.Buffer, DispatchIndexLocation);
        }

        public void InitializeQuad (Direct3D11GraphicsContext graphicsContext, QuadGeometry geometry)
        {
            CpuCounterGeometryInitializer.InitializeQuad(graphicsContext, this, geometry);
        }

        public void Initialize (Direct3D11GraphicsContext graphicsContext, Geometry initialGeometry)
        {
            // Geometry without an index buffer is ignored.
            if (initialGeometry.IndexBufferView == null)
            {
                return;
            }

            // Only the first vertex buffer's counter is checked. The vertex and index counts must
            // both live on the GPU or both on the CPU; a mixed source is ignored.
            Boolean vertexCounterIsGpu = initialGeometry.VertexBuffers[0].VertexCountView.IsInGpuBuffer;
            Boolean faceCounterIsGpu = initialGeometry.IndexBufferView.Value.IndicesView.IsInGpuBuffer;
            if (faceCounterIsGpu != vertexCounterIsGpu)
            {
                return;
            }

            // GPU-held counts are copied by the GPU initializer. Otherwise the CPU path uploads
            // from known counts.
            if (faceCounterIsGpu)
            {
                this.gpuInitializer.Initialize(graphicsContext, this, initialGeometry);
                return;
            }
            
            CpuCounterGeometryInitializer.Initialize(graphicsContext, this, initialGeometry);
        }

        /// <summary>
        /// Runs one thread group that rewrites the dispatch arguments in readCountBuffer from the
        /// counts stored there, then unbinds the buffer so the indirect dispatches and draws that
        /// follow can read it.
        /// </summary>
        private void UpdateDispatchCalls (Direct3D11GraphicsContext graphicsContext, Boolean indexOnly)
        {
            if (indexOnly)
            {
                graphicsContext.SetComputeState(baseShaders.GenerateDispatchCalls());
            }
            else
            {
                graphicsContext.SetComputeState(baseShaders.GenerateDispatchCalls());
            }
            graphicsContext
                .ResourceBindings
                .AttachBufferWriteViewCompute(this.readCountBuffer.WriteView, 0);
            graphicsContext.DispatchX(1);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
        }

        /// <summary>
        /// The thread group counts come from readCountBuffer, not the CPU, so they reflect the
        /// counts from the last UpdatePostDispatch.
        /// </summary>
        public void DispatchPerVertex(Direct3D11GraphicsContext graphicsContext)
        {
            vertexDispatcher.Dispatch(graphicsContext);
        }

        public void DispatchPerFace(Direct3D11GraphicsContext graphicsContext, Boolean clearCounter)
        {
            indexDispatcher.Dispatch(graphicsContext);    
        }

        /// <summary>
        /// The counters must be copied before UpdateDispatchCalls so the new arguments use this
        /// pass's counts. When applyVertex is false the vertex count at offset 64 keeps its
        /// previous value.
        /// </summary>
        public void UpdatePostDispatch (Direct3D11GraphicsContext graphicsContext, Boolean applyVertex = true)
        {
            if (applyVertex)
            {
                graphicsContext.CopyStructureCount(vertexAccumulator, readCountBuffer.Buffer, VertexAccumulatorLocation);
            }
            graphicsContext.CopyStructureCount(faceAccumulator, this.readCountBuffer.Buffer, FaceCountLocation);
            UpdateDispatchCalls(graphicsContext, indexOnly: !applyVertex);
            // Swapping last makes the just-written face data the read side for the next pass and
            // for drawing.
            SwapBuffer();
        }

        public void ClearGenerationBuffer(Direct3D11GraphicsContext graphicsContext)
        {
            // Clears the current read side, after any swap, to 0.
            graphicsContext.ClearWriteView(this.faceData.ReadData.GenerationBuffer.WriteView, 0);
        }

        /// <summary>
        /// Reads counts from t0 and quad indices from the read side at t1, and writes six triangle
        /// indices per quad through u0. Results of the last face pass are seen here only after
        /// SwapBuffer.
        /// </summary>
        public void Triangulate (Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetComputeState(baseShaders.TriangulateQuad());
            graphicsContext.ResourceBindings.AttachBufferReadView(readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.faceData.ReadData.IndexBuffer.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(this.faceData.TriangleFaceBuffer.WriteView, 0);
            indexDispatcher.Dispatch(graphicsContext);

            graphicsContext.SetComputeState(baseShaders.UpdateIndexCount());
            // readCountBuffer is still bound at t0 and is about to be bound for writing, so both
            // read slots are cleared first.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(this.readCountBuffer.WriteView, 0);
            // A single group of UpdateIndexCount rewrites the index count in readCountBuffer, so
            // the draw uses the triangle index count instead of the quad index count.
            graphicsContext.DispatchX(1);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }
        
        /// <summary>
        /// Must swap the face buffers and the Geometry objects together, or geometryRead would draw
        /// the buffers now being written.
        /// </summary>
        public void SwapBuffer()
        {
            this.faceData.SwapBuffers();
            SharpDX.Utilities.Swap(ref geometryRead, ref geometryWrite);
        }
    }
}
