/*
 * Seeds a GPU geometry data store from a geometry whose vertex and index counts are known on the
 * CPU. Each method writes draw arguments, dispatch group counts and a face count into the store's
 * readCountBuffer at fixed byte offsets. It then copies positions, normals and the index buffer
 * into the store's own buffers, plus texture coordinates and object ids when the store enables
 * them and the source has them. InitializeQuad counts four indices per face and Initialize three;
 * otherwise they take the same steps. GpuCounterGeometryInitializer dispatches indirectly from the
 * same offsets, so the two layouts must agree.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Concurrent;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public static class CpuCounterGeometryInitializer
    {
        public static void InitializeQuad(
            Direct3D11GraphicsContext graphicsContext,
            GpuGeometryDataStore dataStore,
            QuadGeometry initialGeometry)
        {
            // Only the first vertex buffer's count sizes every attribute copy below;
            // IndexBufferView is read through .Value, so a geometry with no index buffer throws
            // here.
            int vertexCount = initialGeometry.VertexBuffers[0].VertexCountView.VertexCount;
            int indexCount = initialGeometry.IndexBufferView!.Value.IndicesView.IndexCount;
            // Four indices per quad face: 400 indices give 100 faces, and any remainder is dropped
            // by integer division.
            int faceCount = indexCount / 4;

            DrawInstancedArgs drawInstancedArgs = new DrawInstancedArgs()
            {
                VertexCount = vertexCount,
                InstanceCount = 1,
                StartInstanceLocation = 0,
                StartVertexLocation = 0,
            };
            // readCountBuffer layout by byte offset: 0 holds these four draw values (16 bytes), 16
            // the five indexed-draw values, 36 and 48 the vertex and index dispatch counts, 60 the
            // face count.
            graphicsContext.CopyToBuffer(drawInstancedArgs, dataStore.readCountBuffer.Buffer, 0);

            DrawIndexedInstancedArgs drawIndexedInstancedArgs = new DrawIndexedInstancedArgs()
            {
                BaseVertexLocation = 0,
                IndicesCount = indexCount,
                InstanceCount = 1,
                StartIndexLocation = 0,
                StartInstanceLocation = 0
            };
            graphicsContext.CopyToBuffer(drawIndexedInstancedArgs, dataStore.readCountBuffer.Buffer, 4 * 4);

            //face index counter:
            graphicsContext.CopyToBuffer(faceCount, dataStore.readCountBuffer.Buffer, 15 * 4);

            initialGeometry.TryGetReadView(GeometryLayoutPresets.PositionSemantic, out var pui);
            initialGeometry.TryGetReadView(GeometryLayoutPresets.NormalSemantic, out var nui);
            var indexBufferView = initialGeometry.IndexBufferReadView;

            // Positions and normals are three 4-byte floats per vertex, so 100 vertices copy 1200
            // bytes each, always from offset 0 of the source view's parent buffer.
            graphicsContext.CopyBufferRegion(pui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).Buffer, 0, vertexCount * 3 * 4);
            graphicsContext.CopyBufferRegion(nui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).Buffer, 0, vertexCount * 3 * 4);
            // Optional attributes are copied only when the store was described with them and the
            // source has a matching view; otherwise the store's buffer is not written here.
            if (dataStore.Description.EnableTexCoord && initialGeometry.TryGetReadView(GeometryLayoutPresets.TexCoordSemantic, out var tui))
            {
                graphicsContext.CopyBufferRegion(tui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Texcoord).Buffer, 0, vertexCount * 2 * 4);
            }
            if (dataStore.Description.EnableObjectId && initialGeometry.TryGetReadView(GeometryLayoutPresets.ObjectIdSemantic, out var oi))
            {
                graphicsContext.CopyBufferRegion(oi.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.ObjectId).Buffer, 0, vertexCount * 4);
            }
            // Indices are copied at 4 bytes each, so 400 indices copy 1600 bytes.
            graphicsContext.CopyBufferRegion(indexBufferView.ParentBuffer, 0, dataStore.ReadIndexBuffer.Buffer, 0, indexCount * 4);

            dataStore.ClearGenerationBuffer(graphicsContext);
            // Group counts for 128 items per group along X, with Y and Z fixed at 1; offsets 36
            // and 48 are where GpuCounterGeometryInitializer points DispatchIndirect.
            var vertexDispatches = new Int3(MathUtils.iDivUp(vertexCount, 128), 1, 1);
            var indexDispatches = new Int3(MathUtils.iDivUp(faceCount, 128), 1, 1);
            graphicsContext.CopyToBuffer(vertexDispatches, dataStore.readCountBuffer.Buffer, 9 * 4);
            graphicsContext.CopyToBuffer(indexDispatches, dataStore.readCountBuffer.Buffer, 12 * 4);
        }

        public static void Initialize(
            Direct3D11GraphicsContext graphicsContext,
            GpuGeometryDataStore dataStore,
            Geometry initialGeometry)
        {
            int vertexCount = initialGeometry.VertexBuffers[0].VertexCountView.VertexCount;
            int indexCount = initialGeometry.IndexBufferView!.Value.IndicesView.IndexCount;
            // Three indices per triangle: 300 indices give 100 faces.
            int faceCount = indexCount / 3;

            DrawInstancedArgs drawInstancedArgs = new DrawInstancedArgs()
            {
                VertexCount = vertexCount,
                InstanceCount = 1,
                StartInstanceLocation = 0,
                StartVertexLocation = 0,
            };
            graphicsContext.CopyToBuffer(drawInstancedArgs, dataStore.readCountBuffer.Buffer, 0);

            DrawIndexedInstancedArgs drawIndexedInstancedArgs = new DrawIndexedInstancedArgs()
            {
                BaseVertexLocation = 0,
                IndicesCount = indexCount,
                InstanceCount = 1,
                StartIndexLocation = 0,
                StartInstanceLocation = 0
            };
            graphicsContext.CopyToBuffer(drawIndexedInstancedArgs, dataStore.readCountBuffer.Buffer, 4 * 4);

            //face index counter:
            graphicsContext.CopyToBuffer(faceCount, dataStore.readCountBuffer.Buffer, 15 * 4);

            initialGeometry.TryGetReadView(GeometryLayoutPresets.PositionSemantic, out var pui);
            initialGeometry.TryGetReadView(GeometryLayoutPresets.NormalSemantic, out var nui);
            // The index view comes from TryGetIndexBufferReadView here rather than the
            // IndexBufferReadView property used for quads.
            initialGeometry.TryGetIndexBufferReadView(out var indexBufferView);

            graphicsContext.CopyBufferRegion(pui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Position).Buffer, 0, vertexCount * 3 * 4);
            graphicsContext.CopyBufferRegion(nui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Normal).Buffer, 0, vertexCount * 3 * 4);
            if (dataStore.Description.EnableTexCoord && initialGeometry.TryGetReadView(GeometryLayoutPresets.TexCoordSemantic, out var tui))
            {
                graphicsContext.CopyBufferRegion(tui.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.Texcoord).Buffer, 0, vertexCount * 2 * 4);
            }
            if (dataStore.Description.EnableObjectId && initialGeometry.TryGetReadView(GeometryLayoutPresets.ObjectIdSemantic, out var oi))
            {
                graphicsContext.CopyBufferRegion(oi.ParentBuffer, 0, dataStore.GetVertexBuffer(GeometryVertexAttribute.ObjectId).Buffer, 0, vertexCount * 4);
            }
            graphicsContext.CopyBufferRegion(indexBufferView.ParentBuffer, 0, dataStore.ReadIndexBuffer.Buffer, 0, indexCount * 4);

            dataStore.ClearGenerationBuffer(graphicsContext);
            var vertexDispatches = new Int3(MathUtils.iDivUp(vertexCount, 128), 1, 1);
            var indexDispatches = new Int3(MathUtils.iDivUp(faceCount, 128), 1, 1);
            // 36 and 48 are the same offsets written as 9 * 4 and 12 * 4 in InitializeQuad.
            graphicsContext.CopyToBuffer(vertexDispatches, dataStore.readCountBuffer.Buffer, 36);
            graphicsContext.CopyToBuffer(indexDispatches, dataStore.readCountBuffer.Buffer, 48);
        }
    }
}
