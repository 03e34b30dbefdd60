/*
 * Provides an unlit solid-color material whose pixel shader clips against a bounding sphere. The
 * color and the sphere share one pixel-stage constant buffer, which the Data setter overwrites in
 * full. Prepare binds only that buffer, and Clean has nothing to undo. Dispose releases the buffer
 * and returns the shader collection.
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
    public class UnlitSolidColorWithClipSphereMaterial : IDirect3D11PixelMaterial, IDisposable
    {
        /// <summary>
        /// Uploaded as it is to the constant buffer, and its field order, color then sphere,
        /// defines the data layout that is uploaded.
        /// </summary>
        public struct MaterialData
        {
            public Color4 color;
            public BoundingSphere boundingSphere;
        }
        Direct3D11GraphicsDevice graphicsDevice;

        DynamicConstantBufferWithData<MaterialData> materialBuffer;
        UnlitShaders unlitShaders;

        /// <summary>
        /// Write-only, with no CPU copy kept. Every assignment replaces both fields, so a struct
        /// with only the color set uploads a default sphere with a zero center and a zero radius.
        /// </summary>
        public MaterialData Data { set { materialBuffer.SetData(ref value); } }

        public UnlitSolidColorWithClipSphereMaterial(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBufferWithData<MaterialData>(
                0, ResourceBindingStageFlags.Pixel);

            this.unlitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<UnlitShaders>(
                SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// PerformsClipping is true only for this material among those here, matching its
        /// clip-sphere shader.
        /// </summary>
        public RenderPipeline.PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            return new RenderPipeline.PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = true,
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
            // Picks the clip-sphere variant with or without vertex color, depending on whether the
            // vertex source provides vertex color.
            return unlitShaders.GetShaderClipSphere(vertexSourceResult.VertexColor);
        }

        public void Prepare(LayerRenderer.RenderLayerContext layerContext)
        {
            materialBuffer.AttachToDefaultSlot(layerContext.GraphicsContext);
        }

        /// <summary>
        /// There is nothing to unbind, because no texture or sampler is attached.
        /// </summary>
        public void Clean(LayerRenderer.RenderLayerContext layerContext) { }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref materialBuffer);

            graphicsDevice.ShaderCollectionFactory.Release(unlitShaders);
        }
    }
}
