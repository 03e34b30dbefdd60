/*
 * Supplies sprite geometry as a point list drawn straight from structured buffers, with no vertex
 * layout. Self stores the buffers, counts and base colour for the frame. CheckPixelMaterialOptions
 * matches the vertex features against the material and keeps the resulting renderer options.
 * Prepare then uses those options to pick the vertex-fetch pipeline and draws the sprites once for
 * each transform. Clean detaches the read views afterwards, so the expected order per draw is
 * CheckPixelMaterialOptions, Prepare, then Clean.
 */
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;

    using SeldaVik.Core;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.RenderPipeline;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Runtime.Attributes;
    using SharpDX;
    using SharpDX.Direct3D;
    using System.Runtime.InteropServices;
    using Utilities = SeldaVik.Core.Utilities;

    [ComVisible(false)]
    [ServiceImporter]
    public class SpriteVertexSource :  IDirect3D11VertexSource, IDisposable
    {
        SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer fetchBuffer;
        private DynamicConstantBuffer objectIdBuffer;

        private SpriteVertexFetchShaders vertexFetchShaders;

        StructuredBufferReadView positionBuffer;
        StructuredBufferReadView colorBuffer;
        StructuredBufferReadView radiusBuffer;
        StructuredBufferReadView customId;

        /// <summary>
        /// Each slice is one instance of the whole sprite set, drawn with its own world matrix.
        /// </summary>
        Spread<SharpDX.Matrix> transforms;

        int spriteCount;

        public SpriteVertexSource(SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }

            this.graphicsDevice = graphicsDevice;
            
            this.fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
            this.vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteVertexFetchShaders>(SchaderCollectionStorage.Default);

            this.objectIdBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.vertexFetchShaders);
            Utilities.SafeDispose(ref this.fetchBuffer);
            Utilities.SafeDispose(ref this.objectIdBuffer);
        }

        [Metadata("flt.library.graphics.direct3d11.verterxsources.sprtie", "SpriteVertexSource", "Direct3D11", SubCategory = "", Author = "samplemaker", Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(int spriteCount,
                                int colorCount,
                                int sizeCount,
                                [Default(1.0f)]float radius,
                                SharpDX.Color4 baseColor,
                                SeldaVik.Core.Collections.Spread<SharpDX.Matrix> transform,
                                StructuredBufferReadView positionBuffer,
                                StructuredBufferReadView colorBuffer,
                                StructuredBufferReadView radiusBuffer,
                                StructuredBufferReadView customIdBuffer
                                )
        {
            // Only stores values; nothing is uploaded until Prepare writes the fetch constant
            // buffer.
            this.spriteCount = spriteCount;

            this.fetch.baseColor = (Vector4)baseColor;
            this.fetch.spriteRadius = radius;
            this.fetch.ColorCount = colorCount;
            this.fetch.SizeCount = sizeCount;
            this.fetch.ColorCount = colorBuffer != null ? colorBuffer.ElementCount : 0;
            
            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.radiusBuffer = radiusBuffer;
            this.transforms = transform;
            this.customId = customIdBuffer;
            
            return this;
        }

        /// <summary>
        /// Reads the options field written by CheckPixelMaterialOptions, so the pipeline reflects
        /// the last match made.
        /// </summary>
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var ctx = layerContext.GraphicsContext;
            ctx.WriteConstantBuffer<cbFetch>(this.fetchBuffer, ref fetch);

            // The fetch constants go to the vertex and geometry stages, while the object ID base
            // goes to the vertex stage only.
            ctx.ResourceBindings.AttachConstantBuffer(this.fetchBuffer, 0, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Geometry);
            ctx.ResourceBindings.AttachConstantBuffer(this.objectIdBuffer, 1, ResourceBindingStageFlags.Vertex);

            // The position buffer is bound unconditionally, so it must be set.
            ctx.ResourceBindings.AttachBufferReadView(this.positionBuffer, 0, ResourceBindingStageFlags.Vertex);
            // Position, colour, radius and custom id take slots 0 to 3.
            if (this.colorBuffer != null) { ctx.ResourceBindings.AttachBufferReadView(this.colorBuffer, 1, ResourceBindingStageFlags.Vertex); }
            if (this.radiusBuffer != null) { ctx.ResourceBindings.AttachBufferReadView(this.radiusBuffer, 2, ResourceBindingStageFlags.Vertex); }
            if (customId != null) { ctx.ResourceBindings.AttachBufferReadView(this.customId, 3, ResourceBindingStageFlags.Vertex); }

            // The variant is chosen by whether custom IDs and per-sprite radii exist; without a
            // radius buffer the constant spriteRadius is used.
            var pipelinefetch = vertexFetchShaders.GetVertexfetcher(customId != null, this.radiusBuffer != null, options, pixelShader);
            
            ctx.SetPipelineStateRef(ref pipelinefetch);
            // With no input layout, the vertex stage fetches each point's data from the bound
            // buffers.
            ctx.AttachNullLayout(PrimitiveTopology.PointList);

            // With no transform slices nothing is drawn.
            for (int n = 0; n < this.transforms.SliceCount; n++)
            {
                layerContext.SetWorldMatrix(ctx, ref transforms.GetSliceRef(n));
                // Gives each instance a distinct ID range: with spriteCount 50, the third
                // transform (n = 2) starts at 100.
                ctx.WriteConstantBuffer<int>(this.objectIdBuffer, n * spriteCount);
                ctx.DrawPoints(spriteCount, 0);
            }
        }

        public void Clean(RenderLayerContext layerContext)
        {
            // Detaches the four read slots from both stages, including any that were left unbound.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex | ResourceBindingStageFlags.Geometry);
        }


        /// <summary>
        /// Vertex colour is required only when a colour buffer is present. ObjectId is required
        /// while the ID constant buffer exists.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            var options =
                new VertexSourceOptions()
                {
                    NormalVector = FeatureRequirement.Required,
                    TangentSpace = FeatureRequirement.Disabled,
                    TextureCoordinates = FeatureRequirement.Optional,
                    VertexColor = colorBuffer == null ? FeatureRequirement.Disabled : FeatureRequirement.Required,
                    WorldPosition = FeatureRequirement.Required,
                    ObjectId = objectIdBuffer == null ? FeatureRequirement.Disabled : FeatureRequirement.Required
                };


            var result2 = RenderPipelineUtilities.TryMatchPipeline(ref options, ref pixelMaterialOptions, out result);

            // The options are written whatever the match returned, using the feature results it
            // produced.
            this.options.DepthOnlyRendering = false;
            this.options.TexturingEnabled = result.TextureCoordinates;
            this.options.NormalMappingEnabled = result.TangentSpace;
            this.options.ShadingModel = pixelMaterialOptions.ShadingModel;
            this.options.TesselationEnabled = false;
            this.options.SourceProvidesColor = result.VertexColor;
            this.options.ObjectIdEnabled = result.ObjectId;

            return result2;
        }

        GeometryRendererOptions options;

        cbFetch fetch;
        /// <summary>
        /// Uploaded as a constant buffer, so the field order has to match the layout the
        /// vertex-fetch shaders read.
        /// </summary>
        private struct cbFetch
        {
            public Vector4 baseColor;
            public float spriteRadius;
            public int ColorCount;
            public int SizeCount;
        }
    }
}
