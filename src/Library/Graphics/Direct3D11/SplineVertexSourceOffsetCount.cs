/*
 * Renders splines through the tessellation stages like the fixed-layout spline source. Here each
 * spline's data is located through an offset buffer and a count buffer at domain read slots 4 and
 * 5. Self packs the scalar settings into cbFetch, and Prepare uploads it to constant slot 0 for
 * the hull and domain stages and binds the positions, colors, radius texture and sampler. It then
 * uses the Offset pipeline variant and draws splineCount times VertexPerSpline single-point
 * patches. CheckPixelMaterialOptions sets the options that feed the pipeline choice, and Clean
 * detaches domain read slots 0 through 5.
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
    public class SplineVertexSourceOffsetCount : IDirect3D11VertexSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Holds one cbFetch, bound to the hull and domain stages at constant slot 0.
        /// </summary>
        DynamicConstantBuffer fetchBuffer;
        
        SplineVertexFetchShaders vertexFetchShaders;

        /// <summary>
        /// Domain read slots: positions 0, colors 3, offsets 4, counts 5.
        /// </summary>
        StructuredBufferReadView positionBuffer, colorBuffer, offsetBuffer, countBuffer;
        Texture1dReadView radiusTexture;
        Matrix transform;
        int splineCount;

        /// <summary>
        /// A CPU copy of the settings from Self that is uploaded whole on each Prepare.
        /// </summary>
        cbFetch fetch;
        GeometryRendererOptions options;

        /// <summary>
        /// Field order defines the constant buffer layout the shaders read, so keep it unchanged.
        /// </summary>
        private struct cbFetch
        {
            public float TesselationFactor; //tesselation factor per spline segment based on screen space length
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
        
        public SplineVertexSourceOffsetCount(Direct3D11GraphicsDevice graphicsDevice)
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

        [Operator(false)][Metadata("flt.library.graphics.direct3d11.verterxsources.splineoffset", "SplineOffsetVertexSource", "Direct3D11", SubCategory = "", Author = "ExampleAuthor", Help = "")]
        public IDirect3D11VertexSource Self(int splineCount, int vertexPerSpline, int controlPointPerSpline, float tesselationFactor, float radius,
                Matrix transform, StructuredBufferReadView positionBuffer, 
				StructuredBufferReadView offsetBuffer, StructuredBufferReadView countBuffer,
				StructuredBufferReadView colorBuffer, 
				Texture1dReadView radiusTexture)
        {
            this.splineCount = splineCount;
            // The int converts implicitly, e.g. 6 becomes 6.0f.
            this.fetch.ControlPointPerSpline = controlPointPerSpline;
            this.fetch.Radius = radius;
            this.fetch.TesselationFactor = tesselationFactor;
            this.fetch.VertexPerSpline = vertexPerSpline;
            // Example: a 32-element color buffer gives 32; a null buffer gives 0.
            this.fetch.ColorCount = (colorBuffer == null) ? 0 : colorBuffer.ElementCount;

            this.positionBuffer = positionBuffer;
            this.colorBuffer = colorBuffer;
            this.radiusTexture = radiusTexture;
            this.transform = transform;

            this.countBuffer = countBuffer;
            this.offsetBuffer = offsetBuffer;
			
           
            return this;
        }
        
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader)
        {
            var gfx = layerContext.GraphicsContext;
            // Re-uploaded on each Prepare, so new settings from Self take effect on the next draw.
            gfx.WriteConstantBuffer<cbFetch>(fetchBuffer, ref fetch);
            gfx.ResourceBindings.AttachConstantBuffer(fetchBuffer, 
                0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);

            gfx.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);

            gfx.ResourceBindings.AttachBufferReadView(colorBuffer, 3, ResourceBindingStageFlags.Domain);

            // Sampled in the domain stage with the linear-clamp sampler bound at sampler slot 0.
            gfx.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);
            gfx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 
                0, ResourceBindingStageFlags.Domain);

            // Offsets at slot 4 and counts at slot 5 are bound unconditionally, so the Offset
            // pipeline always sees both slots.
            gfx.ResourceBindings.AttachBufferReadView(offsetBuffer, 4, ResourceBindingStageFlags.Domain);
            gfx.ResourceBindings.AttachBufferReadView(countBuffer, 5, ResourceBindingStageFlags.Domain);

            // Only the texture's presence varies the pipeline here.
            bool hasRadiusTexture = (radiusTexture != null);

            layerContext.SetWorldMatrix(gfx, ref transform);

				// The first argument is the radius-buffer flag, passed as false; the variant
				// depends on the radius texture and the matched options.
				PipelineState pipeline = vertexFetchShaders.GetPipeline_Offset(false, hasRadiusTexture, options, pixelShader
					);
				gfx.SetPipelineState(pipeline);

            // One control point per patch makes each drawn point a separate patch.
            gfx.AttachNullLayout(PrimitiveTopology.PatchListWith1ControlPoints);
            // Example: 8 splines with VertexPerSpline 16 draw 128 points starting at 0.
            gfx.DrawPoints(splineCount * this.fetch.VertexPerSpline, 0);


        }

        /// <summary>
        /// Cleans all bound resources. This is called for each render layer prepare a resource
        /// </summary>
        public void Clean(RenderLayerContext layerContext)
        {
            // Start 0, count 6 covers the domain read slots Prepare binds (0, 1, 3, 4, 5).
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Domain);            
        }

        /// <summary>
        /// Vertex color is offered only when Self stored a color buffer, so Self must come first
        /// for colors to be matched.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result)
        {
            var vsOptions = new VertexSourceOptions()
            {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor =  colorBuffer == null ? FeatureRequirement.Disabled : FeatureRequirement.Optional,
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
            // Set when the match granted vertex color, so the shaders take color from the source.
            this.options.SourceProvidesColor = result.VertexColor;
            this.options.ObjectIdEnabled = result.ObjectId;
            

            return ret;
        }
    }
}
