/*
 * Draws many instances of one Geometry, with per-instance world data read from a structured buffer
 * at vertex read slot 0 and a shared world matrix set through the layer context. Self stores the
 * inputs, and CheckPixelMaterialOptions sets the options that pick the binding context and vertex
 * shader. Prepare draws only if the geometry attaches to that binding context. In that case it
 * writes a constant buffer with the tiling and starting object id, binds the instance buffer and
 * issues an instanced draw. The instance count comes either from a fixed parameter or from the
 * element count of the instance buffer.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)][ServiceImporter]
    public class InstancedGeometryVertexSource : IDirect3D11VertexSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Despite its name it holds a whole cbuf (tiling plus object id), bound to vertex constant
        /// slot 1.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        
        WorldInstancedGeometryVertexFetchShaders vertexFetchShaders;

        Geometry geometry;
        Matrix worldTransform;
        StructuredBufferReadView readView;
        /// <summary>
        /// When true and a buffer is set, the buffer's element count replaces instanceCount.
        /// </summary>
        bool useBufferSizeForInstances;
        int instanceCount;
        Vector2 textureTiling;
        int startObjectId;

        GeometryRendererOptions options;


        /// <summary>
        /// Field order sets the byte layout written to the constant buffer: tiling first, then the
        /// object id.
        /// </summary>
        public struct cbuf
        {
            public Vector2 textureTiling;
            public uint objectId;
        }
        
        public InstancedGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) 
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            // Sized for cbuf, so the Vector2-only write in Prepare fills just its first part.
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuf>();
            this.vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<WorldInstancedGeometryVertexFetchShaders>(
                SchaderCollectionStorage.Default
                ); ;
        }


        /// <summary>
        /// Only stores the inputs; the world buffer view may be null, which changes how the
        /// instance count is chosen.
        /// </summary>
        [Operator(false)][Metadata("flt.library.graphics.direct3d11.verterxsources.instancedgeometry", "InstancedGeometry", "Direct3D11", SubCategory = "VertexSource", Author = "ExampleAuthor", Help = "")]
        public IDirect3D11VertexSource Self(Geometry geometry, 
            Matrix worldTransform, StructuredBufferReadView worldBufferView, bool useBufferSizeForInstances, int startObjectId, int instanceCount,
            [Default(new float[] { 1.0f, 1.0f })] Vector2 textureTiling)
        {
            this.geometry = geometry;
            this.worldTransform = worldTransform;
            this.readView = worldBufferView;
            this.useBufferSizeForInstances = useBufferSizeForInstances;
            this.instanceCount = instanceCount;
            this.textureTiling = textureTiling;
            this.startObjectId = startObjectId;

            return this;
        }
        
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            //prepare tex tiling inputs            
            var gfx = layerContext.GraphicsContext;
            // Written and bound before the attach attempt, so slot 1 carries the tiling even when
            // the geometry fails to attach.
            gfx.WriteConstantBuffer<Vector2>(texTilingBuffer, textureTiling);
            gfx.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

            //prepare geometry
            GeometryBindingContext context = this.vertexFetchShaders.GetBindingContext(options);

            // If the geometry can't be attached to this context, nothing further is bound and no
            // draw happens.
            bool geometryBinded = gfx.TryAttachGeometry(geometry, context);

            if (geometryBinded)
            {

                //Prepare shaders
                VertexShaderResource vs = this.vertexFetchShaders.GetVertexfetcher(options);

                gfx.SetPipelineState(PipelineState.VSPS(vs, pixelShader));

                // The cast does not check the value: under default unchecked conversion a
                // startObjectId of -1 becomes 4294967295.
                cbuf texCb = new cbuf()
                {
                    textureTiling = textureTiling,
                    objectId = (uint)startObjectId
                };  
                gfx.WriteConstantBuffer<cbuf>(texTilingBuffer, ref texCb);
                gfx.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

                layerContext.SetWorldMatrix(gfx, ref worldTransform);

                // Only slot 0 is used, which is the single slot Clean detaches.
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(readView, 0, ResourceBindingStageFlags.Vertex);

                // Example: with useBufferSizeForInstances true and a 100-element buffer, count is
                // 100; if the flag is false or the view is null, the instanceCount parameter (say
                // 10) is used.
                int count = (useBufferSizeForInstances == false || readView == null) ? instanceCount : readView.ElementCount;

                geometry.DrawInstanced(gfx, count);

                return;
            }
        }

        /// <summary>
        /// Cleans all bound resources. This is called for each render layer prepare a resource
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            // Detaches only vertex read slot 0, matching the one read view Prepare attaches.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Tangent space and object id are optional here, so the match can turn on normal mapping
        /// and object ids.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {

            VertexSourceOptions vsOptions = new VertexSourceOptions()
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Optional,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = FeatureRequirement.Optional
            };

            bool ret = RenderPipelineUtilities.TryMatchPipeline(ref vsOptions, ref pixelMaterialOptions, out result);

            //prepare new rendering options
            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            // Also selects the shader variant that reads the starting object id from the constant
            // buffer.
            this.options.ObjectIdEnabled = result.ObjectId;

            return ret;
        }


        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
        }
    }
}
