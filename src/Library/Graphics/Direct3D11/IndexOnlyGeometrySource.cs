/*
 * Draws a Geometry whose positions, normals and texture coordinates come from three structured
 * buffers bound to vertex-stage read slots 0, 1 and 2 instead of from a vertex input layout. Self
 * stores the inputs and returns the same instance to act as the vertex source.
 * CheckPixelMaterialOptions matches features against the pixel material and records them in
 * options. Prepare then uses those options to pick the vertex fetch shader, binds everything and
 * draws, and Clean detaches the three read slots. The constructor creates a tiling constant buffer
 * and a shader collection, and Dispose releases both.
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
    public class IndexOnlyGeometrySource : IDirect3D11VertexSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Sized for one Vector2 (the texture tiling) and bound to vertex constant slot 1 in
        /// Prepare.
        /// </summary>
        DynamicConstantBuffer texTilingBuffer;
        BufferVertexFetchShaders vertexFetchShaders;

        Geometry geometry;
        /// <summary>
        /// Bound to vertex read slots 0, 1 and 2 in that order; only positionBuffer is checked for
        /// null before drawing.
        /// </summary>
        StructuredBufferReadView positionBuffer, normalBuffer, uvBuffer;
        Matrix transform;
        Vector2 textureTiling;
        
        /// <summary>
        /// Written by CheckPixelMaterialOptions and read by Prepare, so the most recent material
        /// match decides which vertex shader variant draws.
        /// </summary>
        GeometryRendererOptions options;

        public IndexOnlyGeometrySource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) 
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            // Paired with the Release call in Dispose on the same factory.
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BufferVertexFetchShaders>(
                SchaderCollectionStorage.Default
                );
        }
        
        /// <summary>
        /// Only stores the inputs, with no validation; a null geometry or position buffer is
        /// handled later by Prepare skipping the draw.
        /// </summary>
        [Operator(false)][Metadata("flt.library.graphics.direct3d11.verterxsources.indexonlygeometry", "IndexOnlyVertexSource", "Direct3D11", SubCategory = "", Author = "ExampleAuthor", Help = "")]
        public IDirect3D11VertexSource Self(Geometry geometry, 
            StructuredBufferReadView positionBuffer, StructuredBufferReadView normalBuffer, StructuredBufferReadView uvBuffer,
            Matrix transform, [Default(new float[] { 1.0f, 1.0f })] Vector2 textureTiling)
        {
            this.geometry = geometry;
            this.positionBuffer = positionBuffer;
            this.normalBuffer = normalBuffer;
            this.uvBuffer = uvBuffer;
            this.transform = transform;
            this.textureTiling = textureTiling;
            return this;
        }
        
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            // Without geometry or positions nothing is bound or drawn for this source.
            if (geometry == null || positionBuffer == null)
                return;

            var gfx = layerContext.GraphicsContext;
            gfx.WriteConstantBuffer<Vector2>(texTilingBuffer, textureTiling);
            gfx.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

            // A null layout means no vertex layout is set, so vertex attributes reach the shader
            // only through the read views bound below.
            gfx.AttachNullLayout(PrimitiveTopology.TriangleList);
            // The geometry adds its own bindings to the context before the draw.
            this.geometry.Attach(gfx);

            //Prepare shaders

            VertexShaderResource vs = this.vertexFetchShaders.GetVertexfetcher(options);

            gfx.SetPipelineState(PipelineState.VSPS(vs, pixelShader));

            gfx.WriteConstantBuffer<Vector2>(texTilingBuffer, textureTiling);
            gfx.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

            layerContext.SetWorldMatrix(gfx, ref transform);
            
            // These slots 0 to 2 must stay in step with the range Clean detaches.
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(normalBuffer, 1, ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(uvBuffer, 2, ResourceBindingStageFlags.Vertex);

            
            geometry.Draw(gfx);
        }

        /// <summary>
        /// Cleans all bound resources. This is called for each render layer prepare a resource
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            // Start 0, count 3 covers exactly the three read views attached in Prepare; constant
            // slot 1 is left bound.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Normals and world position are required, texture coordinates optional, and tangents,
        /// vertex color and object id disabled; TryMatchPipeline fills result and its success flag
        /// is returned as is, while options are updated either way.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            var vsOptions = new VertexSourceOptions()
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = FeatureRequirement.Disabled
            };

           bool ret = RenderPipelineUtilities.TryMatchPipeline(ref vsOptions, ref pixelMaterialOptions, out result);

            //prepare new rendering options
            this.options.DepthOnlyRendering = false;
            // Texturing is on only when the match granted texture coordinates.
            this.options.TexturingEnabled = result.TextureCoordinates;
            // Tangent space is requested as Disabled above, so this follows whatever the match
            // result reports for it.
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            return ret;
        }



        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            // Takes the field by ref so the helper can dispose it and update the field.
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
        }
    }
}
