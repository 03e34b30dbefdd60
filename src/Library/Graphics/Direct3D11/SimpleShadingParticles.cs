/*
 * Renders a mesh once per particle with a flat diffuse color or a tiled texture. SolidColor stores
 * the mesh, reader and material and returns a render layer command that calls Draw. Draw builds
 * options from whether a texture was given and whether the reader has colors, then attaches the
 * mesh. It binds the material and tiling constants, a sampler, particle positions, optional colors
 * and the texture, sets the pipeline and draws, then unbinds the read views. Constant buffers and
 * shader collections live from the constructor until Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [ComVisible(false)]
    public class SimpleShadingParticles : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Diffuse RGB for pixel constant slot 0; ToVector3 drops the color's alpha when it is
        /// written.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Texture tiling factors for vertex constant slot 1.
        /// </summary>
        private DynamicConstantBuffer texTilingBuffer;
        private SimpleShadingShaders shaders;
        /// <summary>
        /// Gives binding contexts that match the geometry to the chosen options, and is also passed
        /// to the pipeline lookup.
        /// </summary>
        private InstancedGeometryVertexFetchShaders vertexFetchShaders;

        public SimpleShadingParticles(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
            this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleShadingShaders>(SchaderCollectionStorage.Default);
            this.vertexFetchShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>(SchaderCollectionStorage.Default);
        }

        /// <summary>
        /// Shader collections go back to the factory, and the buffers are disposed.
        /// </summary>
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.vertexFetchShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.materialBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref this.texTilingBuffer);
        }

        #region Properties
        Geometry geometry;
        ParticleReader particleSystem;
        Color4 diffuseColor;
        Vector2 textureTiling;
        Texture2dReadView diffuseTexture;
        #endregion

        /// <summary>
        /// Keeps the inputs and returns a named command; the work happens each time the layer runs
        /// Draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.forward.simpleshadingparticles", "SimpleShading", "Direct3D11", SubCategory = "RenderLayers.Particles", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            Geometry geometry,
            ParticleReader particleSystem,
            [Default(1f, 1f, 1f, 1f)]Color4 diffuseColor,
            [Default(1f, 1f)]Vector2 textureTiling,
            Texture2dReadView diffuseTexture)
        {
            this.geometry = geometry;
            this.particleSystem = particleSystem;
            this.diffuseColor = diffuseColor;
            this.textureTiling = textureTiling;
            this.diffuseTexture = diffuseTexture;

            return RenderLayerItem.Command("Particles-Simple Shading", Draw);
        }

        /// <summary>
        /// Nothing is drawn unless both a mesh and a reader are set.
        /// </summary>
        private void Draw(RenderLayerContext layerContext)
        {
            if (geometry == null || particleSystem == null)
            {
                return;
            }

            var ctx = layerContext.GraphicsContext;
            GeometryRendererOptions options = new GeometryRendererOptions();
            // Texturing follows the texture input alone; tiling is uploaded either way.
            options.TexturingEnabled = diffuseTexture != null;

            if (particleSystem.HasAttribute(ParticleAttribute.Color))
            {
                options.SourceProvidesColor = true;
            }

            // The binding context depends on the options, so both flags must be set before this
            // call.
            var bindingContext = this.vertexFetchShaders.GetBindingContext(options);
            
            // If the geometry cannot be attached with this context, the whole draw is skipped.
            if (ctx.TryAttachGeometry(geometry, bindingContext))
            {
                ctx.ResourceBindings.AttachConstantBuffer(this.materialBuffer, 0, ResourceBindingStageFlags.Pixel);
                ctx.ResourceBindings.AttachConstantBuffer(this.texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
                ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
                ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);
                
                if (options.SourceProvidesColor)
                {
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Color), 1, ResourceBindingStageFlags.Vertex);
                }

                if (options.TexturingEnabled)
                {
                    ctx.ResourceBindings.AttachTextureReadView(diffuseTexture, 0, ResourceBindingStageFlags.Pixel);
                }

                var state = shaders.GetPipeline(vertexFetchShaders, options);
                ctx.SetPipelineState(state);
                // Constants are written after the pipeline is set but before the draw call that
                // reads them.
                ctx.WriteConstantBuffer(this.materialBuffer, diffuseColor.ToVector3());
                ctx.WriteConstantBuffer(this.texTilingBuffer, this.textureTiling);
                
                // The mesh gets no world transform of its own; per-particle positions are bound at
                // vertex slot 0.
                var matrix = Matrix.Identity;

                layerContext.SetWorldMatrix(ctx, ref matrix);

                this.particleSystem.DrawGeometry(layerContext.GraphicsContext, this.geometry);

                // Unbinds exactly the three read views attached above: position, color and
                // texture.
                ctx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
                ctx.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Vertex);
                ctx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
            }
        }
    }
}
