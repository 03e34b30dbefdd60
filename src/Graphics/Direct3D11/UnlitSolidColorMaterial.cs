/*
 * Draws geometry in one flat, unlit color. Setting Color writes into a pixel-stage constant
 * buffer. Before drawing, Prepare binds that buffer to its default slot, and GetPixelShader picks
 * the shader from the unlit collection. Dispose frees the buffer and hands the shader collection
 * back to the device's factory.
 */
using System;

using SharpDX;
using SharpDX.Direct3D;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using RenderPipeline = SeldaVik.Core.Graphics.RenderPipeline;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Flat unlit color material. The shader variant depends only on whether vertex colors are
    /// present.
    /// </summary>
    public class UnlitSolidColorMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        DynamicConstantBufferWithData<Color4> materialBuffer;
        UnlitShaders unlitShaders;

        /// <summary>
        /// Only a setter is provided. The value goes straight to the GPU buffer, and no copy is
        /// kept.
        /// </summary>
        public Color4 Color { set { materialBuffer.SetData(ref value); } }


        public UnlitSolidColorMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Created for slot 0 of the pixel stage. It holds exactly one Color4, matching what
            // the Color setter uploads.
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<Color4>(
                0, ResourceBindingStageFlags.Pixel);

            // The collection comes from the device's shared factory, so Dispose returns it through
            // Release instead of disposing it directly.
            this.unlitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(
                SchaderCollectionStorage.Default);
        }

        public RenderPipeline.PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            // Normals and world position are required even though the color is flat. Texture
            // coordinates and tangent space are disabled, so meshes need no UVs.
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

        public PixelShaderResource GetPixelShader(ref RenderPipeline.VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            // renderPhase is ignored, so every phase gets the same variant for a given vertex
            // source.
            return unlitShaders.GetShader(vertexSourceResult.VertexColor);
        }

        public void Prepare(LayerRenderer.RenderLayerContext layerContext)
        {
            // Another material can attach its own buffer to this default slot, so this runs each
            // time the material is used.
            materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);
        }

        /// <summary>
        /// Nothing to unbind, because the constant buffer slot is simply overwritten by the next
        /// material.
        /// </summary>
        public void Clean(LayerRenderer.RenderLayerContext layerContext) { }

        public void Dispose()
        {
            // The buffer is freed first. graphicsDevice is still needed on the next line to reach
            // the factory.
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(unlitShaders);
        }
    }
}
