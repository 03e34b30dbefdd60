/*
 * Computes per-vertex tangents and binormals on the GPU for geometry that has texture coordinates
 * and a tangent frame. Apply borrows two scratch buffers from the device resource cache and fills
 * them with per-vertex connection counts and connection entries. It then runs the tangent compute
 * shader over every vertex, reading texcoords, positions and connections and writing the tangent
 * and binormal vertex buffers. Finally it returns the scratch buffers, clears the compute bindings
 * and hands the context to the parent modifiers.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Creates vertex tangents and binormals for triangle meshes
    /// </summary>
    public class VertexTangentsGenerator
    {
        /// <summary>
        /// Caps how many connection entries are reserved per vertex in the connection buffer.
        /// </summary>
        private const int MaxConnectionCount = 8;

        private Direct3D11GraphicsDevice graphicsDevice;

        private BuildVertexConnectionShaders vertexConnectionShaders;
        private GenerateVertexTangentsShaders vertexTangentShaders;

        /// <summary>
        /// Off by default, in which case Apply returns at once and the parent modifiers are not run
        /// either.
        /// </summary>
        public Boolean Enabled = false;

        public Spread<GeometryModifierDelegate> parentModifiers = null;

        /// <param name="graphicsDevice"/>
        /// <param name="vertexConnectionShaders">shader collection used to generate vertex connections</param>
        /// <param name="vertexTangentShaders">shader collection to generate vertex tangents</param>
        public VertexTangentsGenerator(Direct3D11GraphicsDevice graphicsDevice, BuildVertexConnectionShaders vertexConnectionShaders, GenerateVertexTangentsShaders vertexTangentShaders)
        {
            // Only the device is checked; the two shader collections are stored as given.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;
            this.vertexConnectionShaders = vertexConnectionShaders;
            this.vertexTangentShaders = vertexTangentShaders;
        }

        /// <summary>
        /// Creates tangents and binormals for vertices using the geometry data of the given context
        /// </summary>
        /// <param name="modifierContext">Context holding the geometry data and graphics context</param>
        public void Apply(GeometryModifierContext modifierContext)
        {
            if (!Enabled) return;
            // Texcoords are read and the tangent and binormal buffers are written below, so both
            // features must be enabled. Otherwise Apply returns early, which also skips the parent
            // modifiers.
            if (!modifierContext.geometryData.Description.EnableTangentFrame || !modifierContext.geometryData.Description.EnableTexCoord) return;

            var geomData = modifierContext.geometryData;
            var graphicsContext = modifierContext.GraphicsContext;
            var cache = graphicsDevice.ResourceCache;

            //first find the connection count for each vertex
            var buildConnectionParams = new WriteableStructuredBufferDesc { ElementCount = geomData.Description.MaxVertexCount, ElementSize = 4, WriteViewOption = StructuredBufferWriteViewOption.Default };
            // Holds one 4-byte connection count per vertex slot; for a MaxVertexCount of 1000 that
            // is 1000 elements, or 4000 bytes.
            var vertexConnectionCount = cache.LockWriteableStructuredBuffer(buildConnectionParams);

            //then allocate the buffer for vertex indices
            var connectionBufferParams = new WriteableStructuredBufferDesc { ElementCount = geomData.Description.MaxVertexCount * MaxConnectionCount, ElementSize = 12, WriteViewOption = StructuredBufferWriteViewOption.Default };
            // Reserves MaxConnectionCount 12-byte entries per vertex; for 1000 vertices that is
            // 8000 elements, or 96,000 bytes.
            var connectionBuffer = cache.LockWriteableStructuredBuffer(connectionBufferParams);

            //generate the vertex connections
            VertexConnectionsBuilder.GenerateVertexConnections(modifierContext.GraphicsContext, geomData, vertexConnectionShaders, vertexConnectionCount.Resource.WriteView, connectionBuffer.Resource.WriteView);

            //set compute tangents shader
            graphicsContext.SetComputeState(vertexTangentShaders.CS());


            //Bind inputs
            graphicsContext.ResourceBindings.AttachBufferReadView(geomData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            // Read slots 0 to 3 hold the count buffer, texcoords, connection counts and
            // connections, and positions go to slot 10. The tangent shader expects this layout.
            graphicsContext.ResourceBindings.AttachBufferReadView(geomData.GetVertexBuffer(GeometryVertexAttribute.Texcoord).ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(vertexConnectionCount.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(connectionBuffer.Resource.ReadView, 3, ResourceBindingStageFlags.Compute);

            //bind positions
            graphicsContext.ResourceBindings.AttachBufferReadView(geomData.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView, 10, ResourceBindingStageFlags.Compute);

            //bind tangents and binormals as output
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geomData.GetVertexBuffer(GeometryVertexAttribute.Tangent).WriteView, 0);
            // The two outputs go to compute write slots 0 and 1.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geomData.GetVertexBuffer(GeometryVertexAttribute.Binormal).WriteView, 1);

            //dispatch
            modifierContext.DispatchPerVertex();
            // The locks taken on the cache are released once the dispatch has been issued.
            connectionBuffer.Unlock();
            vertexConnectionCount.Unlock();            
            //unbind

            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);
            // Detaching read slots 0 to 3 and slot 10 matches the bindings made above, so later
            // passes do not see these views.
            graphicsContext.ResourceBindings.DetachResourceReadView(10, ResourceBindingStageFlags.Compute);

            // The write views are cleared so the tangent and binormal buffers can be bound as
            // inputs afterwards.
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(1);

            // Parent modifiers run only after tangents are written, and only when neither early
            // return was taken.
            parentModifiers.ApplyAll(modifierContext);
        }

    }
}
