/*
 * Supplies an unlit pixel material that samples one input texture with a single pixel shader,
 * using per-material values held in a pixel-stage constant buffer. Each property setter changes a
 * local copy of the material struct and uploads the whole struct, so the buffer holds the latest
 * values. During drawing, Prepare binds the buffer, sampler and texture, and Clean unbinds the
 * texture afterwards. Both depend on InputTexture, so it should stay the same between the two
 * calls. Dispose releases the buffer and returns the shader collection to the device factory.
 */
using System;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using RenderPipeline = SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Graphics.Direct3D11
{
    public class MatcapMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Created on the pixel stage, and it receives the full matData struct on every property
        /// write.
        /// </summary>
        DynamicConstantBufferWithData<matData> materialBuffer;
        MatcapShaders shaders;

        public Texture2dReadView InputTexture;
        public SamplerState InputSampler;

        /// <summary>
        /// CPU-side copy of the buffer contents. Each setter changes one field and then uploads all
        /// of it, so a Color set earlier survives a later FlipY write.
        /// </summary>
        matData mat;

        public Color4 Color  { set { mat.color = value; materialBuffer.SetData(ref mat); } }
        /// <summary>
        /// Booleans are stored as int 1 or 0 to match the struct layout that gets uploaded, so
        /// FlipY = true writes flipY = 1.
        /// </summary>
        public bool FlipY { set { mat.flipY = value ? 1 : 0; materialBuffer.SetData(ref mat); } }
        public bool FlipNormal { set { mat.flipNormal = value ? 1 : 0; materialBuffer.SetData(ref mat); } }

        public MatcapMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // The buffer is created with slot 0 and the pixel stage flag, and Prepare binds it
            // again through AttachToDefaultSlot.
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<matData>(
                0, ResourceBindingStageFlags.Pixel);

            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<MatcapShaders>(
                       SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Every render phase gets the same options: normals and world positions are required,
        /// vertex color is optional, and texture coordinates and tangents are disabled.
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
                TextureCoordinates = RenderPipeline.FeatureRequirement.Disabled,
                VertexColor = RenderPipeline.FeatureRequirement.Optional,
                WritesCustomDepth = false
            };
        }

        /// <summary>
        /// Ignores the vertex source and the phase, so one shader serves every combination.
        /// </summary>
        public PixelShaderResource GetPixelShader(ref RenderPipeline.VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            return shaders.GetShader();
        }

        public void Prepare(LayerRenderer.RenderLayerContext layerContext)
        {
            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);

            // Without a texture only the constant buffer is bound, and Clean then detaches
            // nothing.
            if (InputTexture != null)
            {
                // A missing sampler is replaced by the device's linear-wrap preset and stored back
                // in InputSampler, so later frames reuse it.
                if (InputSampler == null)
                    InputSampler = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap);

                ctx.ResourceBindings.AttachSampler(InputSampler,
                    0, ResourceBindingStageFlags.Pixel);

                ctx.ResourceBindings.AttachTextureReadView(InputTexture,
                    0, ResourceBindingStageFlags.Pixel);
            }
        }

        /// <summary>
        /// Only the texture read view on slot 0 is detached; the sampler and the constant buffer
        /// stay bound.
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

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// The field order and types, a Color4 followed by two ints, define the data layout that is
        /// uploaded to the buffer.
        /// </summary>
        struct matData
        {
            public Color4 color;
            public int flipY;
            public int flipNormal;
        }
    }
}
