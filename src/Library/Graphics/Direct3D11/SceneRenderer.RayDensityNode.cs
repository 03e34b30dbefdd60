/*
 * Builds a render-layer command that draws a quad sampling a 3D texture, passing two colours, a
 * density scale and gamma to the pixel stage through a constant buffer. SolidColor stores the
 * inputs, transposing the transform, and returns a command wrapping Draw. When the command runs,
 * Draw optionally pushes a render state and binds the buffer, sampler and volume. It then draws
 * the quad with the stored world matrix and undoes the state and volume binding. The quad, buffer
 * and shaders are created once and freed in Dispose.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{

    [ServiceImporter]
    [ComVisible(false)]
    public class RayDensityNode : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice = null;

        private DynamicConstantBuffer materialBuffer;
        private DensityVolumeShaders shaders;
        private RenderState renderState;

        private Geometry quad;
        /// <summary>
        /// The disposer handed back by CreateQuad; Dispose releases the quad through this, not
        /// through quad itself.
        /// </summary>
        private IDisposable disposeQuad;

        /// <summary>
        /// Kept across calls: SolidColor fills the colours, scale and gamma, and Draw adds
        /// VolumeSize before uploading the whole struct.
        /// </summary>
        private cbData data;

        private Texture3dReadView readView;
        private SharpDX.Matrix transform;

        #region Constructors
        public RayDensityNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DensityVolumeShaders>();

            this.quad = this.graphicsDevice.GeometryFactory.CreateQuad(new Quad(2), false, out disposeQuad);
        }
        #endregion

        #region Draw API
        [Metadata("flt.library.graphics.direct3d11.forward.raydensity", "RayCastDensity", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Texture3dReadView readView,
            SharpDX.Matrix transform,
            SharpDX.Color4 color1,
            [Default(1.0f)]
            SharpDX.Color4 color2,
            float densityScale = 1.0f,
            float gamma = 1.0f)
        {
            this.renderState = renderState;
            this.readView = readView;
            // Transposed once here, so each Draw passes the already transposed matrix to
            // SetWorldMatrix.
            this.transform = SharpDX.Matrix.Transpose(transform);

            this.data.Color1 = color1;
            this.data.Color2 = color2;
            // The densityScale argument is stored under the ColorScale field.
            this.data.ColorScale = densityScale;
            this.data.Gamma = gamma;

            var renderLayer = RenderLayerItem.Command("Raycast Density", this.Draw);

            return renderLayer;
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // Without a volume the layer draws nothing and changes no state.
            if (readView == null)
                return;

            var ctx = layerContext.GraphicsContext;

            // The state is pushed only when one is given and popped further down under the same
            // test, so the state stack stays balanced.
            if (this.renderState != null)
                ctx.PushState(this.renderState);

            // Taken from the view at draw time; a 64×32×16 volume gives VolumeSize (64, 32, 16).
            data.VolumeSize = new Vector3(this.readView.Size.X, this.readView.Size.Y, this.readView.Size.Z);

            ctx.WriteConstantBuffer(this.materialBuffer, ref data);
            ctx.ResourceBindings.AttachConstantBuffer(this.materialBuffer, 0, ResourceBindingStageFlags.Pixel);

            ctx.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);

            ctx.ResourceBindings.AttachTextureReadView(this.readView, 0, ResourceBindingStageFlags.Pixel);

            // The quad is attached against the shader collection's context, and the pipeline is
            // set before the world matrix and the draw.
            ctx.TryAttachGeometry(this.quad, this.shaders.Context);
            ctx.SetPipelineState(this.shaders.GetPipeline());

            layerContext.SetWorldMatrix(ctx, ref transform);
            this.quad.Draw(ctx);

            if (this.renderState != null)
                ctx.PopState();

            // Unbinds pixel slot 0 so the volume does not stay bound as a shader input after this
            // layer.
            ctx.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            Core.Utilities.SafeDispose(ref this.materialBuffer);
            Core.Utilities.SafeDispose(ref this.disposeQuad);
        }

        #endregion

        #region Helper
        /// <summary>
        /// Uploaded whole on each Draw: VolumeSize and ColorScale share the first 16 bytes, each
        /// colour fills 16 more, and Gamma follows.
        /// </summary>
        struct cbData
        {
            public Vector3 VolumeSize;
            public float ColorScale;

            public Color4 Color1;
            public Color4 Color2;

            public float Gamma;
        }
        #endregion
    }
}
