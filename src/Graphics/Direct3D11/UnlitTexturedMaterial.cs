/*
 * Provides an unlit material that tints by a color and can sample an optional input texture. The
 * color is the only value in a pixel-stage constant buffer. The shader variant is chosen for each
 * vertex source by whether texture coordinates and vertex colors are available. Prepare binds the
 * buffer and, if InputTexture is set, a sampler and the texture on slot 0; Clean detaches that
 * texture under the same condition. Dispose releases the buffer and returns the shader collection.
 */
using System;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using RenderPipeline = SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Graphics.Direct3D11
{
    public class UnlitTexturedMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Holds a single Color4 with no CPU copy, which is why Color is write-only.
        /// </summary>
        DynamicConstantBufferWithData<Color4> materialBuffer;
        UnlitShaders unlitShaders;

        public Texture2dReadView InputTexture;
        public SamplerState InputSampler;

        /// <summary>
        /// Each assignment uploads the value immediately.
        /// </summary>
        public Color4 Color { set { materialBuffer.SetData(ref value); } }


        public UnlitTexturedMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<Color4>(
                0, ResourceBindingStageFlags.Pixel);

            this.unlitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(
                SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Texture coordinates are Optional, so the pipeline may or may not supply them, and
        /// GetPixelShader adapts to either case.
        /// </summary>
        public RenderPipeline.PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            return new RenderPipeline.PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = false,
                ShadingModel = ShadingModel.Unlit,
                NormalVector = RenderPipeline.FeatureRequirement.Required,
                WorldPosition = RenderPipeline.FeatureRequirement.Required,
                TangentSpace = RenderPipeline.FeatureRequirement.Disabled,
                TextureCoordinates = RenderPipeline.FeatureRequirement.Optional,
                VertexColor = RenderPipeline.FeatureRequirement.Optional,
                WritesCustomDepth = false
            };
        }

        public PixelShaderResource GetPixelShader(ref RenderPipeline.VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            // With coordinates the textured variant is chosen; without them the plain variant is
            // chosen, even when InputTexture is set.
            if (vertexSourceResult.TextureCoordinates)
            {
                return unlitShaders.GetShaderTextured(vertexSourceResult.VertexColor);
            }

            return unlitShaders.GetShader(vertexSourceResult.VertexColor);
        }

        public void Prepare(LayerRenderer.RenderLayerContext layerContext)
        {
            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);

            // Binding depends only on InputTexture and not on whether the chosen shader variant is
            // textured.
            if (InputTexture != null)
            {
                // Falls back to the device's linear-wrap preset and stores it, so later frames
                // reuse the same sampler.
                if (InputSampler == null)
                    InputSampler = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap);

                ctx.ResourceBindings.AttachSampler(InputSampler,
                    0, ResourceBindingStageFlags.Pixel);

                ctx.ResourceBindings.AttachTextureReadView(InputTexture,
                    0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Only the texture read view on slot 0 is detached, and the sampler stays bound.
        /// </summary>
        public void Clean(LayerRenderer.RenderLayerContext layerContext)
        {
            if (InputTexture != null)
            {
                layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(unlitShaders);
        }
    }
}
