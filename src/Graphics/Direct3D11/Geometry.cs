/*
 * Describes one drawable mesh on Direct3D11: its topology, vertex buffers, optional index buffer,
 * layout binding id and bounds, and issues the matching draw call. The constructor packs buffer
 * pointers, strides and index format into a geometry view, which Attach later hands to the
 * context's resource bindings. Every draw path picks between a CPU-known count and a count stored
 * in a GPU dispatch buffer, using an indirect draw for the latter. Subsets reuse the same index
 * buffer with different first-index and count pairs, and a custom draw action, set only by
 * NullVertex, replaces buffer-based drawing.
 */
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LowLevel;
using System;
using System.Runtime.InteropServices;



namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public class Geometry
    {
        /// <summary>
        /// Stored as given and copied into the geometry view so draw calls and attachment agree on
        /// topology.
        /// </summary>
        private SharpDX.Direct3D.PrimitiveTopology primitiveTopology;
        /// <summary>
        /// Slot order matters: for preset layouts position is slot 0 and the other attributes
        /// follow at fixed slots, and for custom layouts slot i serves input element i.
        /// </summary>
        private VertexBufferReadView[] vertexBufferReadViews;
        private IndexBufferReadView? indexBufferReadView; // if null, does not exist
        private GeometryLayout geometryLayout;
        /// <summary>
        /// Binding id from the geometry binding cache, used to look up the input layout built for
        /// this geometry's layout.
        /// </summary>
        private int layoutSlotId;
        private BoundingBox? boundingBox;
        /// <summary>
        /// Native-side description of the buffers, filled once in the constructor and passed by
        /// reference in Attach.
        /// </summary>
        private GeometryView geometryView;
        /// <summary>
        /// Starts empty, so SubsetCount is 0 until SetSubsetInformation is called.
        /// </summary>
        IndexBufferReadView[] subsetIndexView = new IndexBufferReadView[0];
        /// <summary>
        /// When set, Draw, DrawVertex and DrawInstanced run only this action and skip buffer-based drawing.
        /// </summary>
        private Action<Direct3D11GraphicsContext> customDrawAction;

        /// <summary>
        /// Only the first vertex buffer's count is read; a GPU-held count is fetched through the
        /// readback pipeline, otherwise the CPU value is returned.
        /// </summary>
        public int ReadVertexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            var vertexCounter = vertexBufferReadViews[0].VertexCountView;
            if (vertexCounter.IsInGpuBuffer)
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<Int32>(vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation);
            return vertexCounter.VertexCount;
        }

        /// <summary>
        /// Needs an index buffer, since reading Value of an empty nullable throws
        /// InvalidOperationException.
        /// </summary>
        public int ReadIndexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            if (IndexBufferView.Value.IndicesView.IsInGpuBuffer)
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<Int32>(IndexBufferView.Value.IndicesView.DispatchBuffer, IndexBufferView.Value.IndicesView.IndexCountLocation);
            return IndexBufferView.Value.IndicesView.IndexCount;
        }


        public VertexBufferReadView[] VertexBuffers { get { return vertexBufferReadViews; } }
        public IndexBufferReadView? IndexBufferView { get { return indexBufferReadView; } }

        public PrimitiveTopology Topology { get { return primitiveTopology; } }
        /// <summary>
        /// Preset layouts answer only the five names checked below, and any other name gives false;
        /// custom layouts match when any input element has exactly this semantic name.
        /// </summary>
        public bool HasAttribute(string semanticName)
        {
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                var presetLayout = geometryLayout.Preset.Layout;
                if (semanticName == "POSITION") return presetLayout.HasPosition();
                if (semanticName == "NORMAL") return presetLayout.HasNormals();
                if (semanticName == "TEXCOORD") return presetLayout.HasTexcoords();
                if (semanticName == "COLOR") return presetLayout.HasColor();
                if (semanticName == "OBJECTID") return presetLayout.HasObjectId();
            }
            else
            {
                var elements = geometryLayout.Custom.InputElements;
                for(int i=0;i<elements.Length;++i)
                {
                    if (elements[i].SemanticName == semanticName)
                        return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Succeeds only when an index buffer exists and it carries a shader read view.
        /// </summary>
        public bool TryGetIndexBufferReadView(out RawBufferReadView readview)
        {
            if (indexBufferReadView.HasValue && indexBufferReadView.Value.ShaderReadView != null)
            {
                readview = indexBufferReadView.Value.ShaderReadView;
                return true;
            }
            readview = null;
            return false;
        }

        /// <summary>
        /// Maps a semantic name to the read view of the vertex buffer holding it; for presets the
        /// slot is fixed per layout, for example OBJECTID is slot 1 in Position3_ObjectID but slot
        /// 2 in Position3_Normal3_ObjectID, after the normals.
        /// </summary>
        public bool TryGetReadView(string SemanticName, out RawBufferReadView readView)
        {
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                if (SemanticName == "POSITION")
                {
                    var presetLayout = geometryLayout.Preset.Layout;
                    switch (presetLayout)
                    {
                        case VertexLayoutPreset.Position3_Normal3_UV2:
                        case VertexLayoutPreset.Position3:
                        case VertexLayoutPreset.Position3_Normal3:
                        case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                        case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                        case VertexLayoutPreset.Position3_Normal3_ObjectID:
                        case VertexLayoutPreset.Position3_ObjectID:
                            // Every preset listed here begins with position, so position always
                            // sits in slot 0.
                            readView = vertexBufferReadViews[0].ShaderReadView; return true;
                        default: break;
                    }
                }
                if (SemanticName == "NORMAL")
                {
                    var presetLayout = geometryLayout.Preset.Layout;
                    switch (presetLayout)
                    {
                        case VertexLayoutPreset.Position3_Normal3_UV2:
                        case VertexLayoutPreset.Position3_Normal3:
                        case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                        case VertexLayoutPreset.Position3_Normal3_ObjectID:
                            readView = vertexBufferReadViews[1].ShaderReadView; return true;
                        default: break;
                    }
                }
                if (SemanticName == "TEXCOORD")
                {
                    var presetLayout = geometryLayout.Preset.Layout;
                    switch (presetLayout)
                    {
                        case VertexLayoutPreset.Position3_Normal3_UV2:
                        case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                        case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                            // Position3_Color4f_UV2_Array keeps texture coordinates in slot 2,
                            // behind the color data.
                            readView = vertexBufferReadViews[2].ShaderReadView; return true;
                        default: break;
                    }
                }
                if (SemanticName == "OBJECTID")
                {
                    var presetLayout = geometryLayout.Preset.Layout;
                    switch (presetLayout)
                    {
                        case VertexLayoutPreset.Position3_ObjectID:
                            readView = vertexBufferReadViews[1].ShaderReadView; return true;
                        case VertexLayoutPreset.Position3_Normal3_ObjectID:
                            readView = vertexBufferReadViews[2].ShaderReadView; return true;
                    }
                }

            }
            else
            {
                // custom
                for (int i = 0; i < geometryLayout.Custom.InputElements.Length; ++i)
                {
                    // Assumes one vertex buffer per input element, in the same order as the
                    // elements.
                    if (SemanticName == geometryLayout.Custom.InputElements[i].SemanticName)
                    {
                        readView = vertexBufferReadViews[i].ShaderReadView;
                        return true;
                    }
                }
            }
            // Reached for unknown names and for presets that lack the requested attribute.
            readView = null;
            return false;
        }

        public int LayoutSlotId
        {
            get { return layoutSlotId; }
        }

        public Geometry(SharpDX.Direct3D.PrimitiveTopology primitiveTopology, GeometryLayout geometryLayout, int layoutSlotId, IndexBufferReadView? indexBufferReadView, BoundingBox? boundingBox, params VertexBufferReadView[] vertexBufferReadViews)
        {
            this.primitiveTopology = primitiveTopology;
            this.indexBufferReadView = indexBufferReadView;
            this.vertexBufferReadViews = vertexBufferReadViews;
            this.geometryLayout = geometryLayout;
            this.layoutSlotId = layoutSlotId;
            this.boundingBox = boundingBox;

            // The geometry view mirrors the managed fields so the context can bind everything from
            // one structure.
            geometryView.Topology = primitiveTopology;
            geometryView.VertexBufferCount = this.vertexBufferReadViews.Length;
            for (int i = 0; i < this.vertexBufferReadViews.Length; ++i)
            {
                var vb = vertexBufferReadViews[i];
                // Slot i receives the native buffer pointer and the vertex size as its stride.
                geometryView.SetVertexBuffer(i, vb.Buffer.NativePointer, vb.VertexSize);
            }
            if (indexBufferReadView.HasValue)
            {
                geometryView.IndexBuffer = indexBufferReadView.Value.Buffer.NativePointer;
                // The flag is the inverse of LargeIndexFormat: 1 selects the small index format, 0
                // the large one.
                geometryView.Index_Small_Format = indexBufferReadView.Value.LargeIndexFormat ? 0 : 1;
            }
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachGeometryView(ref geometryView);
        }

        /// <summary>
        /// Non-indexed draw that ignores the index buffer and the custom action, and does nothing
        /// when there are no vertex buffers.
        /// </summary>
        public void DrawPerVertex(Direct3D11GraphicsContext graphicsContext)
        {
            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;
            if (vertexBufferReadViews.Length > 0)
            {
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    var vertexCounter = vertexBufferReadViews[0].VertexCountView;
                    // Writes an instance count of 1 four bytes past the count, which is the
                    // instance-count field of the Direct3D11 indirect argument layout, so the
                    // indirect draw runs exactly one instance.
                    graphicsContext.CopyToBuffer(1, vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation + 4);
                    devCtx.DrawInstancedIndirect(vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation);
                }
                else
                {
                    devCtx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
                }
            }
        }

        public BoundingBox? BoundingBox { get { return boundingBox; } }

        /// <summary>
        /// Like DrawPerVertex but honors the custom action; without one it needs at least one
        /// vertex buffer.
        /// </summary>
        public void DrawVertex(Direct3D11GraphicsContext graphicsContext)
        {
            if (customDrawAction != null)
            {
                this.customDrawAction(graphicsContext);
                return;
            }

            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
            {
                var vertexCounter = vertexBufferReadViews[0].VertexCountView;
                graphicsContext.CopyToBuffer(1, vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation + 4);
                devCtx.DrawInstancedIndirect(vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation);
            }
            else
            {
                devCtx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
            }
        }
        /// <summary>
        /// Each pair is first index and index count; for example [(0,36),(36,12)] makes two subsets
        /// covering indices 0 to 35 and 36 to 47. Replaces any earlier subsets and needs an index
        /// buffer.
        /// </summary>
        public void SetSubsetInformation(Tuple<int,int>[] views)
        {
            subsetIndexView = new IndexBufferReadView[views.Length];
            for(int i=0;i<views.Length;++i)
            {
                // Each subset starts as a copy of the full index view, so it keeps the buffer and
                // format and changes only the region.
                subsetIndexView[i] = indexBufferReadView.Value;          
                subsetIndexView[i].FirstIndexLocation = views[i].Item1;
                subsetIndexView[i].IndicesView.IndexCount = views[i].Item2;
            }
    
         
        }

        /// <summary>
        /// Narrows the main index view to a region used by Draw and DrawInstanced.
        /// </summary>
        public void SetIndexRegion(int location,int indicesCount)
        {
            var readView = indexBufferReadView.Value;
            readView.FirstIndexLocation = location;
            readView.IndicesView.IndexCount = indicesCount;
            // Nullable Value returns a copy, so the changed struct must be assigned back to take
            // effect.
            indexBufferReadView = readView;
        }

        /// <summary>
        /// Indexed draw when an index buffer exists, otherwise a draw over the first vertex
        /// buffer's vertex count.
        /// </summary>
        public void Draw(Direct3D11GraphicsContext graphicsContext)
        {
            if (customDrawAction != null)
            {
                this.customDrawAction(graphicsContext);
                return;
            }

            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            if (indexBufferReadView.HasValue)
            {

                var indexView = indexBufferReadView.Value;
                if (indexView.IndicesView.IsInGpuBuffer)
                {
                    graphicsContext.CopyToBuffer(1, indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation + 4);
                    devCtx.DrawIndexedInstancedIndirect(indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation);
                }
                else
                {
                    // Base vertex is always 0, so indices address vertices from the start of the
                    // vertex buffers.
                    devCtx.DrawIndexed(indexView.IndicesView.IndexCount, indexView.FirstIndexLocation, 0);
                }
            }
            else
            {
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    var vertexCounter = vertexBufferReadViews[0].VertexCountView;
                    graphicsContext.CopyToBuffer(1, vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation + 4);
                    devCtx.DrawInstancedIndirect(vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation);
                }
                else
                {
                    devCtx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
                }
            }
        }

        /// <summary>
        /// Draws without an index buffer bound to the call: the index count is used as the vertex
        /// count and the first index location as the start vertex. Returns early when there is no
        /// index buffer.
        /// </summary>
        public void DrawFace(Direct3D11GraphicsContext graphicsContext)
        {
            if (IndexBufferView == null)
                return;

            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            var indexView = indexBufferReadView.Value;
            if (indexView.IndicesView.IsInGpuBuffer)
            {
                graphicsContext.CopyToBuffer(1, indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation + 4);
                devCtx.DrawInstancedIndirect(indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation);
            }
            else
            {
                devCtx.Draw(indexView.IndicesView.IndexCount, indexView.FirstIndexLocation);
            }
        }

        /// <summary>
        /// Draws one region set by SetSubsetInformation; subsetIndex must be below SubsetCount.
        /// </summary>
        public void DrawSubset(Direct3D11GraphicsContext graphicsContext, int subsetIndex)
        {
            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            var indexView = subsetIndexView[subsetIndex];
            if (indexView.IndicesView.IsInGpuBuffer)
            {
                graphicsContext.CopyToBuffer(1, indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation + 4);
                devCtx.DrawIndexedInstancedIndirect(indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation);
            }
            else
            {
                devCtx.DrawIndexed(indexView.IndicesView.IndexCount, indexView.FirstIndexLocation, 0);
            }
        }

        /// <summary>
        /// Same path selection as Draw, with instanceCount passed through; on the CPU-count path
        /// start index, base vertex and start instance are all 0.
        /// </summary>
        public void DrawInstanced(Direct3D11GraphicsContext graphicsContext, int instanceCount)
        {
            if (customDrawAction != null)
            {
                this.customDrawAction(graphicsContext);
                return;
            }

            var devCtx = (SharpDX.Direct3D11.DeviceContext)graphicsContext;

            if (indexBufferReadView.HasValue)
            {
                var indexView = indexBufferReadView.Value;
                if (indexView.IndicesView.IsInGpuBuffer)
                {
                    // The requested instance count replaces the default of 1 in the dispatch
                    // buffer's instance field.
                    graphicsContext.CopyToBuffer(instanceCount, indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation + 4);
                    devCtx.DrawIndexedInstancedIndirect(indexView.IndicesView.DispatchBuffer, indexView.IndicesView.IndexCountLocation);
                }
                else
                {
                    devCtx.DrawIndexedInstanced(indexView.IndicesView.IndexCount, instanceCount, indexView.FirstIndexLocation, 0,0);
                }
            }
            else
            {
                // The GPU-counted path writes instanceCount into the dispatch buffer before the
                // indirect draw.
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    var vertexCounter = vertexBufferReadViews[0].VertexCountView;
                    graphicsContext.CopyToBuffer(instanceCount, vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation + 4);
                    devCtx.DrawInstancedIndirect(vertexCounter.DispatchBuffer, vertexCounter.VertexCountLocation);
                }
                else
                {
                    devCtx.DrawInstanced(vertexBufferReadViews[0].VertexCountView.VertexCount,instanceCount, 0 , 0);
                }
            }
        }

        public int SubsetCount
        {
            get
            {
                return subsetIndexView.Length;
            }
        }

        /// <summary>
        /// Builds a new geometry that shares the vertex buffers, layout and bounds but uses the
        /// subset's index region; the new geometry has no subsets and no custom action.
        /// </summary>
        public Geometry GetSubset(int subsetIndex)
        {
            return new Geometry(primitiveTopology, geometryLayout, layoutSlotId, subsetIndexView[subsetIndex], boundingBox, vertexBufferReadViews);
        }


        /// <summary>
        /// Creates geometry with no buffers whose draw only attaches a null layout and draws
        /// points; Draw, DrawVertex and DrawInstanced run that action, while DrawPerVertex and
        /// DrawFace draw nothing, as there are no vertex or index buffers.
        /// </summary>
        public static Geometry NullVertex(Direct3D11GraphicsDevice graphicsDevice, int vertexCount, int instanceCount = 1, PrimitiveTopology topology = PrimitiveTopology.PointList)
        {           
            var nullLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array);
            var nullLayoutSlot = graphicsDevice.GeometryBindingCache.GetBindingId(nullLayout);
            var nullGeometry = new Geometry(topology, GeometryLayout.AsPreset(VertexLayoutPreset.Null,VertexLayoutPacking.Packed),nullLayoutSlot, null, null);
            nullGeometry.customDrawAction = (ctx) =>
            {
                ctx.AttachNullLayout(topology);
                // The vertex and instance counts are captured when NullVertex is called, so the
                // instanceCount passed to DrawInstanced does not change them.
                ctx.DrawPointsInstanced(vertexCount, instanceCount);
            };

            return nullGeometry;
        }
    }
}
