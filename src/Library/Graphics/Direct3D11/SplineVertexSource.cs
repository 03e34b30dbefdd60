/*
 * Renders splines through the tessellation stages with no vertex buffer. It draws splineCount
 * times VertexPerSpline points as one-control-point patches under a null layout, and the hull and
 * domain shaders read control points, colors and radii from buffers and a texture. Self packs the
 * scalar settings into cbFetch, which Prepare uploads to constant slot 0 for the hull and domain
 * stages. The pipeline comes from three inputs: whether a per-spline element count buffer is
 * present, whether a radius buffer is present and whether a radius texture is present, together
 * with the options from CheckPixelMaterialOptions. Clean detaches domain read slots 0 through 6.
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
using SeldaVik.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;


namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ComVisible(false)][ServiceImporter]
    public class SplineVertexSource : IDirect3D11VertexSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds one cbFetch and is bound to the hull and domain stages, not the vertex stage.
        /// </summary>
        DynamicConstantBuffer fetchBuffer;
        
        SplineVertexFetchShaders vertexFetchShaders;

        /// <summary>
        /// Domain read slots: positions 0, colors 3, element counts 5, radii 6.
        /// </summary>
        StructuredBufferReadView positionBuffer, colorBuffer, radiusBuffer, elementCountBuffer;
        /// <summary>
        /// Bound at domain read slot 1 and sampled with the linear-clamp sampler at sampler slot 0.
        /// </summary>
        Texture1dReadView radiusTexture;
        Matrix transform;
        int splineCount;

        /// <summary>
        /// A CPU copy of the settings from Self; it is uploaded whole on every Prepare.
        /// </summary>
        cbFetch fetch;
        GeometryRendererOptions options;

        /// <summary>
        /// Field order defines the constant buffer layout the shaders read, so fields must not be
        /// reordered or retyped independently.
        /// </summary>
        private struct cbFetch
        {
            public float TesselationFactor; //tesselation factor per spline segment based on screen space length
            /// <summary>
            /// Also used on the CPU to size the point draw.
            /// </summary>
            public int VertexPerSpline;
            /// <summary>
            /// Stored as float although Self receives an int.
            /// </summary>
            public float ControlPointPerSpline;
            public float Radius;
            /// <summary>
            /// Number of entries in the color buffer, or 0 when there is none.
            /// </summary>
            public int ColorCount;
        }
        
        public SplineVertexSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) 
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
            this.vertexFetchShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>(
                SchaderCollectionStorage.Default
                ); ;
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref fetchBuffer);
        }

        [Operator(false)][Metadata("flt.library.graphics.direct3d11.verterxsources.spline", "SplineVertexSource", "Direct3D11", SubCategory = "", Author = "ExampleAuthor", Help = "")]
        public IDirect3D11VertexSource Self(int splineCount, int vertexPerSpline, int controlPointPerSpline, float tesselationFactor, float radius,
                Matrix transform, StructuredBufferReadView positionBuffer, StructuredBufferReadView colorBuffer,
                StructuredBufferReadView radiusBuffer, StructuredBufferReadView elementCountBuffer, Texture1dReadView radiusTexture)
        {
            this.splineCount = splineCount;
            // The int converts implicitly, e.g. 4 becomes 4.0f.
            this.fetch.ControlPointPerSpline = controlPointPerSpline;
            this.fetch.Radius = radius;
            this.fetch.TesselationFactor = tesselationFactor;
            this.fetch.VertexPerSpline = vertexPerSpline;
            // Example: a 16-element color buffer gives 16; no color buffer gives 0.
            this.fetch.ColorCount = (colorBuffer == null) ? 0 : colorBuffer.ElementCount;

            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.elementCountBuffer = elementCountBuffer;
            this.radiusTexture = radiusTexture;
            this.radiusBuffer = radiusBuffer;
            this.transform = transform;
           
            return this;
        }
        
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var gfx = layerContext.GraphicsContext;
            // Re-uploaded each Prepare, so changes made through Self take effect on the next draw.
            gfx.WriteConstantBuffer<cbFetch>(fetchBuffer, ref fetch);
            gfx.ResourceBindings.AttachConstantBuffer(fetchBuffer, 
                0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);

            gfx.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);

            // A null colorBuffer is passed through to the bind call unchanged; ColorCount is 0 in
            // that case.
            gfx.ResourceBindings.AttachBufferReadView(colorBuffer, 3, ResourceBindingStageFlags.Domain);

            gfx.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);
            gfx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 
                0, ResourceBindingStageFlags.Domain);

            gfx.ResourceBindings.AttachBufferReadView(radiusBuffer, 6, ResourceBindingStageFlags.Domain);

            // Together with the element count buffer check below, these flags choose among the
            // precompiled pipeline variants.
            bool hasRadiusTexture = (radiusTexture != null), hasRadiusBuffer = (radiusBuffer != null);

            layerContext.SetWorldMatrix(gfx, ref transform);

            // With per-spline element counts the Grid_Count pipeline is used, which also needs
            // slot 5 bound; otherwise the Grid_Fixed pipeline is used.
            if (this.elementCountBuffer != null)
            {
                gfx.ResourceBindings.AttachBufferReadView(elementCountBuffer, 5, ResourceBindingStageFlags.Domain);
                PipelineState pipeline = vertexFetchShaders.GetPipeline_Grid_Count(
                        hasRadiusBuffer, hasRadiusTexture, options, pixelShader
                        );
                gfx.SetPipelineState(pipeline);
            }
            else
            {
                PipelineState pipeline = vertexFetchShaders.GetPipeline_Grid_Fixed(
                    hasRadiusBuffer, hasRadiusTexture, options, pixelShader
                    );
                gfx.SetPipelineState(pipeline);
            }

            // With one control point per patch, each drawn point becomes its own patch for the
            // hull stage.
            gfx.AttachNullLayout(PrimitiveTopology.PatchListWith1ControlPoints);
            // Example: 10 splines with VertexPerSpline 32 draw 320 points starting at 0; the
            // product is computed in int.
            gfx.DrawPoints(splineCount * this.fetch.VertexPerSpline, 0);


        }

        /// <summary>
        /// Cleans all bound resources. This is called for each render layer prepare a resource
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            // Start 0, count 7 covers every domain read slot Prepare may use (0, 1, 3, 5, 6).
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 7, ResourceBindingStageFlags.Domain);            
        }

        /// <summary>
        /// Vertex color is offered only when Self stored a color buffer, so Self must run before
        /// this check for colors to be matched.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            var vsOptions = new VertexSourceOptions()
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = colorBuffer == null ? FeatureRequirement.Disabled : FeatureRequirement.Optional,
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
            // Tells the shaders to take color from the source when the match granted vertex color.
            this.options.SourceProvidesColor = result.VertexColor;
            this.options.ObjectIdEnabled = result.ObjectId;
            

            return ret;
        }
    }
}
