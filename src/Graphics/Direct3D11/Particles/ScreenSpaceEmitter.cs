/*
 * Turns a screen-space image into particles with a compute shader that runs one thread per texel
 * of the input texture. Emit needs an input and a depth texture. Normal and custom ID textures are
 * optional and are used only when the texture exists and the destination buffers carry that
 * attribute. Camera data from the assigned camera, or the default one, goes to a second constant
 * buffer, and the reported count is the texel count of the input texture.
 */
using SharpDX;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Interop;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Drawing;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ScreenSpaceEmitter : IParticleEmitter, System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        public enum EmitMode
        {
            All,
            Fixed

        }

        public bool Enabled = true;
        public string Name { get { return "Screen Space"; } }


        public int EmitterID;
        public Texture2dReadView InputTexture;
        public Texture2dReadView NormalTexture;
        public Texture2dReadView DepthTexture;
        public Texture2dReadView CustomIdTexture;

        public Camera camera;

        ScreenSpaceEmitterShaders shaders;

        /// <summary>
        /// Public so callers can set Transform, baseColor and EmitterID directly; Emit overwrites
        /// the resolution fields on every run.
        /// </summary>
        public data bufferData;
        DynamicConstantBuffer cbuffer;
        DynamicConstantBuffer cameraBuffer;

        CameraConstantBuffer camData;


        /// <summary>
        /// Uploaded as-is through WriteConstantBuffer, so its field order and sizes are the
        /// constant buffer layout at slot 0.
        /// </summary>
        public struct data
        {
            public Matrix Transform;
            public Color4 baseColor;

            public uint TextureResolutionX;
            public uint TextureResolutionY;

            public Vector2 InvTextureResolution;

            public uint EmitterID;

        }

        public ScreenSpaceEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ScreenSpaceEmitterShaders>(SchaderCollectionStorage.Default);

            this.cbuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            this.cameraBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<CameraConstantBuffer>();

        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Input and depth textures are required; normal and custom ID textures are checked
            // later and only narrow the attribute mask.
            if (this.InputTexture == null || this.DepthTexture == null || !this.Enabled)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            this.bufferData.TextureResolutionX = (uint)this.InputTexture.Size.Width;
            this.bufferData.TextureResolutionY = (uint)this.InputTexture.Size.Height;

            // For example, a 1920 by 1080 input gives (1/1920, 1/1080).
            this.bufferData.InvTextureResolution = new Vector2(1f / this.InputTexture.Size.Width,1f / this.InputTexture.Size.Height);

            (this.camera ?? Camera.Default).SetConstantBuffer(ref camData);


            bool destHasPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool destHasColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            // Normals are written only when the destination has them and a normal texture is set;
            // custom data follows the same rule.
            bool destHasNormal = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) && this.NormalTexture != null;
            bool destHasEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            bool destHasCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom) && this.CustomIdTexture != null;


            ParticleAttribute attr = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (destHasColor)
                attr |= ParticleAttribute.Color;
            if (destHasNormal)
                attr |= ParticleAttribute.Normals;
            if (destHasEmitterID)
                attr |= ParticleAttribute.EmitterID;
            if (destHasPosition)
                attr |= ParticleAttribute.InitialPosition;
            if (destHasCustom)
                attr |= ParticleAttribute.Custom;

            // The variant is chosen from the same flags that build the mask, so the shader and the
            // bound attributes agree.
            var pipeline = this.shaders.GetEmitter(destHasPosition, destHasEmitterID, destHasColor, destHasNormal, destHasCustom);

            graphicsContext.SetComputeState(pipeline);

            // Destination buffers are bound for write before the upload and dispatch, and released
            // by bind.Dispose once the dispatch is issued.
            var bind = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attr);

            // The shader takes the transform transposed; the stored value stays as the node set it.
            var transposed = this.bufferData;
            transposed.Transform = Matrix.Transpose(this.bufferData.Transform);
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref transposed);
            graphicsContext.WriteConstantBuffer<CameraConstantBuffer>(cameraBuffer, ref camData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Compute);
            // Camera data goes to constant buffer slot 12, apart from the emitter data at slot 0.
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cameraBuffer, 12, ResourceBindingStageFlags.Compute);

            // The input, normal, depth and custom ID textures take slots 0 to 3, and the detach
            // after the dispatch clears the same four slots.
            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.NormalTexture, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.DepthTexture, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(this.CustomIdTexture, 3, ResourceBindingStageFlags.Compute);

            // One thread runs per texel in 16 by 16 groups, so an input 1920 texels wide fills
            // exactly 120 groups across.
            graphicsContext.DispatchXY(this.InputTexture.Size, new Size2(16, 16));

            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);

            bind.Dispose();

            // The count is the texel count of the input texture, for example 1920 × 1080 =
            // 2073600.
            return ParticleEmitterResult.Static((uint)(InputTexture.Size.Width * InputTexture.Size.Height), attr);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.cbuffer);
            Utilities.SafeDispose(ref this.cameraBuffer);

            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
