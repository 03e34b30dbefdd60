/*
 * Copies a geometry into a GPU geometry data store when its vertex and index counts live in GPU
 * buffers. Initialize binds the source position, normal and index views for reading and the
 * store's matching buffers for writing, and copies the two counts into a small constant buffer on
 * the GPU. It then runs a one-group compute pass with readCountBuffer bound for writing, followed
 * by two indirect dispatches that copy vertices and indices using group counts at offsets 36 and
 * 48 of that buffer. The shaders, constant buffer and both binding tables are created once in the
 * constructor and reused until Dispose.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Concurrent;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public class GpuCounterGeometryInitializer : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;

        private CopyShaders copyShaders;
        private DefaultConstantBuffer constantBuffer;
        private ResourceBindingTable resourceTableRead;
        private ResourceBindingTable resourceTableGeometryWrite;

        public GpuCounterGeometryInitializer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            copyShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CopyShaders>(SchaderCollectionStorage.Default);
            constantBuffer = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<locationBuffer>();
            // Three read slots and three write slots for the compute stage; slots 0 to 2 hold
            // positions, normals and indices in Initialize.
            var _tableReadBuilder = new ResourceBindingTableBuilder().AddShaderResourcesEntry(0, 3, ResourceBindingStageFlags.Compute);
            resourceTableRead = _tableReadBuilder.Build();

            var _tableWriteBuilder = new ResourceBindingTableBuilder().AddComputeWriteEntry(0, 3);
            resourceTableGeometryWrite = _tableWriteBuilder.Build();
        }

        /// <summary>
        /// Lays out the constant buffer: byte 0 receives the source vertex count and byte 4 the
        /// index count, both copied on the GPU in Initialize.
        /// </summary>
        private struct locationBuffer
        {
            public int VertexCountLocation;
            public int IndexCountLocation;
        }

        public void Initialize(
            Direct3D11GraphicsContext graphicsContext,
            GpuGeometryDataStore dataStore,
            Geometry initialGeometry)
        {
            // If the position, normal or index view is missing, nothing is bound or dispatched and
            // the store is left as it was.
            if (!initialGeometry.TryGetReadView(GeometryLayoutPresets.PositionSemantic, out var positionUav))
            {
                return;
            }
            if (!initialGeometry.TryGetReadView(GeometryLayoutPresets.NormalSemantic, out var normalUav))
            {
                return;
            }
            if (!initialGeometry.TryGetIndexBufferReadView(out var indexUav))
            {
                return;
            }

            resourceTableRead.SetShaderResource(0, 0, positionUav.View.NativePointer);
            resourceTableRead.SetShaderResource(0, 1, normalUav.View.NativePointer);
            resourceTableRead.SetShaderResource(0, 2, indexUav.View.NativePointer);

            // Only positions, normals and indices are bound here; texture coordinates and object
            // ids are not copied by this path.
            resourceTableGeometryWrite.SetWriteView(0, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView.View.NativePointer, 0);
            resourceTableGeometryWrite.SetWriteView(0, 1, dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView.View.NativePointer, 0);
            resourceTableGeometryWrite.SetWriteView(0, 2, dataStore.ReadIndexBuffer.WriteView.View.NativePointer, 0);

            var vertexCounterView = initialGeometry.VertexBuffers[0].VertexCountView;
            var indexCounterView = initialGeometry.IndexBufferView!.Value.IndicesView;

            // Each 4-byte count is copied GPU to GPU from its source dispatch buffer at its count
            // location, so the CPU never reads it; destinations 0 and 4 follow the locationBuffer
            // field order.
            graphicsContext.CopyBufferRegion(vertexCounterView.DispatchBuffer, vertexCounterView.VertexCountLocation, constantBuffer, 0, 4);
            graphicsContext.CopyBufferRegion(indexCounterView.DispatchBuffer, indexCounterView.IndexCountLocation, constantBuffer, 4, 4);

            graphicsContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTable(ref resourceTableRead);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(dataStore.readCountBuffer.WriteView, 0);
            // A single thread group runs this pass with the constant buffer, the three source
            // views and readCountBuffer's write view at slot 0.
            graphicsContext.SetComputeState(copyShaders.CS_GenerateCall);
            graphicsContext.DispatchX(1);
            // The geometry write table is attached only after the generate pass, for the two copy
            // passes.
            graphicsContext.ResourceBindings.AttachTable(ref resourceTableGeometryWrite);

            graphicsContext.SetComputeState(copyShaders.CS_Vertex);
            // Offsets 36 and 48 of readCountBuffer hold the vertex and index group counts, the
            // layout CpuCounterGeometryInitializer also writes.
            graphicsContext.DispatchIndirect(dataStore.readCountBuffer.Buffer, 36);

            graphicsContext.SetComputeState(copyShaders.CS_Index);
            graphicsContext.DispatchIndirect(dataStore.readCountBuffer.Buffer, 48);

            //clear:
            graphicsContext.ResourceBindings.DetachTable(ref resourceTableRead);
            // Both tables are detached so the source and store views do not stay bound on the
            // context after the call.
            graphicsContext.ResourceBindings.DetachTable(ref resourceTableGeometryWrite);
            dataStore.ClearGenerationBuffer(graphicsContext);
        }

        public void Dispose()
        {
            // The shader collection is released through the factory that created it instead of
            // being disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(copyShaders);
            Utilities.SafeDispose(ref constantBuffer);
            Utilities.SafeDispose(ref resourceTableRead);
            Utilities.SafeDispose(ref resourceTableGeometryWrite);
        }
    }
    public class CopyShaders : IDisposable
    {
        /// <summary>
        /// These fields are not assigned in this class; each ShaderDescriptor names the effect file
        /// and entry point of its compute shader, and instances are created through
        /// CreateShaderCollection.
        /// </summary>
        [ShaderDescriptor(effectPath: "/fx/modifiers/Copy.fx",
            entryPoint: "CS_GenerateCountBuffer", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_generatecall = null!;

        [ShaderDescriptor(effectPath: "/fx/modifiers/Copy.fx",
            entryPoint: "CS_Copy_Vertices", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_vertex = null!;

        [ShaderDescriptor(effectPath: "/fx/modifiers/Copy.fx",
            entryPoint: "CS_Copy_Indices", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs_index = null!;
        public void Dispose()
        {
            Utilities.SafeDispose(ref cs_generatecall);
            Utilities.SafeDispose(ref cs_vertex);
            Utilities.SafeDispose(ref cs_index);
        }

        public ComputeShaderResource CS_GenerateCall { get => cs_generatecall; }
        public ComputeShaderResource CS_Vertex { get => cs_vertex; }
        public ComputeShaderResource CS_Index { get => cs_index; }

    }
}
