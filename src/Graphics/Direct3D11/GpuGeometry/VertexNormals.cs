/*
 * Recomputes vertex normals on the GPU in two compute passes. First the connection builder scans
 * each face through the index buffer and appends vertex pairs that form an edge into a connection
 * buffer, writing a count per vertex. Then the normal shader reads those counts and pairs together
 * with positions and writes the normal attribute. Both scratch buffers are locked from the device
 * resource cache during Apply and unlocked afterwards. parentModifiers run last.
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
    /// Stateless helper: all buffers come from the caller, which owns them and must size them for
    /// the geometry.
    /// </summary>
    public static class VertexConnectionsBuilder
    {
        /// <summary>
        /// Build vertex connections by appending to connect buffer all vertex pairs that forms an edge in the mesh.
        /// Also write vertex connection count to counterBuffer.
        /// </summary>
        public static void GenerateVertexConnections(
            Direct3D11GraphicsContext graphicsContext,
            GpuGeometryDataStore geometryData,
            BuildVertexConnectionShaders shaders,
            StructuredBufferWriteView connectionCountBufferView,
            StructuredBufferWriteView connectBufferView)
        {
            // Zeroes the count view first so no value from an earlier use of the buffer survives
            // into this pass.
            graphicsContext.ClearWriteView(connectionCountBufferView, 0);
            graphicsContext.SetComputeState(shaders.CS());
            graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.ReadIndexBufferView, 1, ResourceBindingStageFlags.Compute); // used to iterate edge per face
            // Counts go to write view 0 and pairs go to write view 1; both stay bound until the
            // detach below.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(connectionCountBufferView, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(connectBufferView, 1, 0);
            // One dispatch per face, since edges are found face by face from the index buffer.
            geometryData.DispatchPerFace(graphicsContext, false);
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            // Write views 0 and 1 are released one at a time after the two read views, so no
            // compute binding is left behind for the normal pass.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);
        }
    }

    [ShaderCollection("Build vertex connection", SchaderCollectionStorage.PreferShared)]
    public class BuildVertexConnectionShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/BuildVertexConnections.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;

        public void Dispose()
        {
            Utilities.SafeDispose(ref cs);
        }

        public ComputeShaderResource CS()
        {
            return this.cs;
        }
    }


    /// <summary>
    /// Uses the CS_Uniform entry point of ComputeNormals.fx rather than CS.
    /// </summary>
    [ShaderCollection("vertex normals", SchaderCollectionStorage.PreferShared)]
    public class GenerateVertexNormalsShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/ComputeNormals.fx", "CS_Uniform", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;

        public void Dispose()
        {
            Utilities.SafeDispose(ref cs);
        }

        public ComputeShaderResource CS()
        {
            return this.cs;
        }
    }

    /// <summary>
    /// Holds the ComputeTangents.fx compute shader under the shared "vertex tangents" collection.
    /// </summary>
    [ShaderCollection("vertex tangents", SchaderCollectionStorage.PreferShared)]
    public class GenerateVertexTangentsShaders : IDisposable
    {
        [ShaderDescriptor("/fx/modifiers/ComputeTangents.fx", "CS", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource cs = null;

        public void Dispose()
        {
            Utilities.SafeDispose(ref cs);
        }

        public ComputeShaderResource CS()
        {
            return this.cs;
        }
    }

    /// <summary>
    /// Rebuilds the normal attribute from positions and mesh connectivity. It owns no GPU resources
    /// of its own and has no Dispose.
    /// </summary>
    public class VertexNormalsGenerator
    {
        /// <summary>
        /// Sets the per-vertex room in the connection buffer. The buffer holds MaxVertexCount × 8
        /// Int3 entries, so 1000 vertices reserve 8000 of them (96,000 bytes).
        /// </summary>
        private const int MaxConnectionCount = 8;

        private Direct3D11GraphicsDevice graphicsDevice = null;
        private BuildVertexConnectionShaders vertexConnectionShaders;
        private GenerateVertexNormalsShaders vertexNormalShaders;

        public bool Enabled = false;

        public Spread<GeometryModifierDelegate> parentModifiers;

        public VertexNormalsGenerator(
            Direct3D11GraphicsDevice graphicsDevice,
            BuildVertexConnectionShaders vertexConnectionShaders,
            GenerateVertexNormalsShaders vertexNormalShaders)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.vertexConnectionShaders = vertexConnectionShaders;
            this.vertexNormalShaders = vertexNormalShaders;
        }

        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!Enabled)
                return;

            GpuGeometryDataStore geoData = modifierContext.geometryData;
            Direct3D11GraphicsContext graphicsContext = modifierContext.GraphicsContext;

            Direct3D11ResourceCache resourceCache = this.graphicsDevice.ResourceCache;
            // Uses one uint per vertex for the connection count, sized by the description's
            // MaxVertexCount rather than the live vertex count.
            var vertexConnectCountBuffer = resourceCache.LockWriteableStructuredBuffer(
                new WriteableStructuredBufferDesc()
                {
                    ElementCount = geoData.Description.MaxVertexCount,
                    ElementSize = sizeof(uint),
                    WriteViewOption = StructuredBufferWriteViewOption.Default
                });

            var vertexConnectBuffer = this.graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
                new WriteableStructuredBufferDesc()
                {
                    ElementCount = geoData.Description.MaxVertexCount * MaxConnectionCount, // max 8 connections
                    ElementSize = SharpDX.Utilities.SizeOf<SharpDX.Int3>(),
                    WriteViewOption = StructuredBufferWriteViewOption.Default
                });

            // Must run before the normal pass, which reads both buffers this call fills.
            VertexConnectionsBuilder.GenerateVertexConnections(graphicsContext, geoData, this.vertexConnectionShaders, vertexConnectCountBuffer.Resource.WriteView, vertexConnectBuffer.Resource.WriteView);


            graphicsContext.SetComputeState(this.vertexNormalShaders.CS());
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(vertexConnectCountBuffer.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(vertexConnectBuffer.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            // Positions sit at read slot 10, the same slot the UV projection uses, beside the
            // count and connection views at slots 1 and 2.
            graphicsContext.ResourceBindings.AttachBufferReadView(geoData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, 10, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geoData.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView, 0);

            modifierContext.DispatchPerVertex();

            // Both scratch buffers are returned to the resource cache once the normal dispatch has
            // been issued.
            vertexConnectBuffer.Unlock();
            vertexConnectCountBuffer.Unlock();
            
            // detach
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            // Slot 10 lies outside the 0-to-2 range cleared above, so it is detached separately.
            graphicsContext.ResourceBindings.DetachResourceReadView(10, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // traverse
            parentModifiers.ApplyAll(modifierContext);
        }

    }
}
