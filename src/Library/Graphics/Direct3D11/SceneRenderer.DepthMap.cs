/*
 * Builds a render-layer command that draws a PBR metallic pass from a depth texture and an
 * optional diffuse texture. SolidColor only copies its inputs into fields and returns a command
 * wrapping Draw. Draw reads those fields when the command runs, fills the material constant buffer
 * and binds both textures through a two-slot table. It then picks a pipeline by render phase,
 * normal flipping and diffuse presence and draws three vertices. The buffer, shader collection and
 * table are made once in the constructor and freed in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;

using D3D = SharpDX.Direct3D;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    /// <summary>
    /// Holds the parameters of the latest SolidColor call, so every command made by one instance
    /// draws with whatever the fields hold when it runs.
    /// </summary>
    [ServiceImporter]
    [ComVisible(false)]
    public class DetphMapMetallic : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice = null;

        /// <summary>
        /// Sized for cbMaterial and bound to pixel constant slot 0 on every Draw.
        /// </summary>
        private DynamicConstantBuffer materialBuffer;
        private DepthMapShaders shaders;
        private ResourceBindingTable texturesTable;

        private Texture2dReadView depthMapTexture;

        #region State
        private Texture2dReadView diffuseMapTexture;
        private bool flipNormals;

        private SharpDX.Color4 emissiveColor;
        private SharpDX.Color4 diffuseColor;

        private float metalness;
        private float roughness;
        private float reflectionInstensity;
        private float ambientInstensity;
        private float aoFactor;
        #endregion

        #region Constructors
        public DetphMapMetallic(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthMapShaders>(() => new DepthMapShaders(this.graphicsDevice));

            // Two pixel-stage shader resource slots starting at 0: slot 0 takes the depth map and
            // slot 1 the diffuse map.
            var builder = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel);

            this.texturesTable = builder.Build();
        }
        #endregion

        #region Draw API
        [Metadata("flt.library.graphics.direct3d11.forward.depthmappbr", "PbrDepthMap", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            bool flipNormals,
            SharpDX.Color4 emissiveColor,
            [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })]
            SharpDX.Color4 diffuseColor,
            float metalness,
            float roughness,
            float reflectionIntensity,
            float ambientIntensity,
            float aoFactor,
            Texture2dReadView depthTexture,
            Texture2dReadView diffuseMapTexture)
        {
            // Only stored here; nothing reaches the GPU until Draw runs, so a second SolidColor
            // call before then replaces the values the earlier command will use.
            this.flipNormals = flipNormals;

            this.emissiveColor = emissiveColor;
            this.diffuseColor = diffuseColor;

            this.metalness = metalness;
            this.roughness = roughness;
            this.reflectionInstensity = reflectionIntensity;
            this.ambientInstensity = ambientIntensity;

            this.aoFactor = aoFactor;

            this.depthMapTexture = depthTexture;
            this.diffuseMapTexture = diffuseMapTexture;

            var renderLayer = RenderLayerItem.Command("Pbr Metallic - Depth Map", this.Draw);

            return renderLayer;
        }

        /// <summary>
        /// A missing view maps to IntPtr.Zero, which leaves that table slot with no resource; Draw
        /// relies on this for the optional diffuse map.
        /// </summary>
        private IntPtr GetNativeViewPointer(ref Texture2dReadView readView)
        {
            if (readView == null)
                return IntPtr.Zero;

            else
                return readView.View.NativePointer;
        }

        private void Draw(RenderLayerContext layerContext)
        {
            var ctx = layerContext.GraphicsContext;

            // The constant buffer and sampler are attached before the depth check, so they are
            // bound even when nothing is drawn.
            ctx.ResourceBindings.AttachConstantBuffer(this.materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);

            // Without a depth map this pass draws nothing.
            if (this.depthMapTexture != null)
            {
                this.texturesTable.SetShaderResource(0, 0, GetNativeViewPointer(ref this.depthMapTexture));
                // This may be IntPtr.Zero when there is no diffuse map, and the pipeline chosen
                // below learns the same through its last argument.
                this.texturesTable.SetShaderResource(0, 1, GetNativeViewPointer(ref this.diffuseMapTexture));
                ctx.ResourceBindings.AttachTable(ref this.texturesTable);

                // ToVector3 drops the alpha of both colours, and metalness travels in the x of
                // specularColor with y and z zero, so metalness 0.8 is stored as (0.8, 0, 0).
                cbMaterial cbMaterial = new cbMaterial()
                {
                    ambientIntensity = this.ambientInstensity,
                    ambientOcclusionFactor = this.aoFactor,
                    diffuseColor = this.diffuseColor.ToVector3(),
                    emissiveColor = this.emissiveColor.ToVector3(),
                    reflectionIntensity = this.reflectionInstensity,
                    roughness = this.roughness,
                    specularColor = new Vector3(this.metalness, 0, 0)
                };

                ctx.WriteConstantBuffer(this.materialBuffer, ref cbMaterial);

                // The second flag is true only in the GBuffer phase; for example, a GBuffer pass
                // with no diffuse map and flipNormals false asks for (PbrMetallic, true, false,
                // false).
                var shader = this.shaders.GetPipeline(
                    ShadingModel.PbrMetallic,
                    layerContext.RenderPhase == RenderPhaseType.GBuffer,
                    this.flipNormals,
                    this.diffuseMapTexture != null);

                ctx.SetPipelineState(shader);
                // No input layout or vertex buffer is attached, so the three vertices drawn below
                // get their positions from the vertex shader alone.
                ctx.AttachNullLayout(D3D.PrimitiveTopology.TriangleList);
                ctx.DrawPoints(3, 0);

                // Detaching the table after the draw keeps both textures from staying bound for
                // later layers.
                ctx.ResourceBindings.DetachTable(ref this.texturesTable);
            }
        }
        #endregion

        /// <summary>
        /// The null check frees the buffer at most once; the shader collection is handed back to
        /// the factory that created it instead of being disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.materialBuffer != null)
            {
                this.materialBuffer.Dispose();
                this.materialBuffer = null;
            }

            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

            this.texturesTable.Dispose();
        }

        /// <summary>
        /// Copied byte for byte into materialBuffer. Each Vector3 is followed by a float, so every
        /// pair fills one 16-byte constant register, and reordering the fields shifts the offsets
        /// the shader reads.
        /// </summary>
        private struct cbMaterial
        {
            public SharpDX.Vector3 emissiveColor;
            public float roughness;

            public SharpDX.Vector3 diffuseColor;
            public float ambientOcclusionFactor;

            public SharpDX.Vector3 specularColor;
            public float reflectionIntensity;

            public float ambientIntensity;

        }
    }
}
