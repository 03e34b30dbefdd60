/*
 * Projects a texture onto the scene as a post process. Apply first copies the input into the
 * output framebuffer with a blit. With that framebuffer still bound, it then draws a second
 * full-screen triangle that samples scene depth and EffectProperties.InputTexture through
 * ProjectionMatrix, optionally with the normal texture and an extra RenderState. Shader parameters
 * travel in one constant buffer, refilled from EffectProperties on each call.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ComVisible(false)]
    public class ProjectTextureUnit : IScenePostProcessorUnit, IDisposable
    {
        public Properties EffectProperties { get; private set; }

        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer constantBuffer;

        private ProjectTextureShaders shaders;
        private BlitShaders blitShaders;
        private ScenePostProcessorUnitDescriptor descriptor;
        /// <summary>
        /// Staging copy of the constant buffer, overwritten from EffectProperties on every Apply.
        /// </summary>
        private cbuffer cbdata;


        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get
            {
                return this.descriptor;
            }
        }

        public string Name
        {
            get
            {
                return "Project Texture";
            }
        }

        /// <summary>
        /// Throws for a null device. Otherwise it creates the constant buffer and two shader
        /// collections, one for the projection and one for the blit; Dispose releases all three.
        /// </summary>
        public ProjectTextureUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;




            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection(() => new ProjectTextureShaders(this.graphicsDevice), SchaderCollectionStorage.Default);
            blitShaders = this.graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection(() => new BlitShaders(this.graphicsDevice), SchaderCollectionStorage.Default);

            descriptor = new ScenePostProcessorUnitDescriptor();
            EffectProperties = new Properties();
            descriptor.Kind = ScenePostProcessorKind.DepthOfField;

        }


        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            // Uses the device's own graphics context rather than processorContext.GraphicsContext.
            var device = graphicsDevice.GraphicsContext;
            device.AttachNullLayout(PrimitiveTopology.TriangleList);
            device.ResourceBindings.AttachConstantBuffer(this.constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            device.PushFrameBuffer(outputFrameBuffer);
            // This blit draw copies input into the output before the projection draw is added on
            // top.
            device.SetPipelineState(blitShaders.BlitTexture());
            device.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            device.DrawPoints(3, 0);

            device.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
            // Slot 0 is reused for depth because the blit draw has already consumed input.
            device.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);
            device.ResourceBindings.AttachTextureReadView(EffectProperties.InputTexture, 1, ResourceBindingStageFlags.Pixel);


            // Transposed because a SharpDX Matrix is row-major, while HLSL constant buffers
            // default to column-major packing.
            cbdata.projection = Matrix.Transpose(EffectProperties.ProjectionMatrix);
            cbdata.borderColor = EffectProperties.BorderColor;
            cbdata.maximumZ = EffectProperties.MaximumZ;
            cbdata.CameraDirection = EffectProperties.CameraDirection;
            cbdata.NormalAttenuationFactor = EffectProperties.NormalAttenuationFactor;

            device.WriteConstantBuffer(constantBuffer, ref cbdata);

            // The normal-based variant is chosen only when UseNormalTexture is set and the context
            // has normals; BorderClamp picks the variant in either branch.
            if (EffectProperties.UseNormalTexture && processorContext.NormalTexture != null)
            {
                device.ResourceBindings.AttachTextureReadView(processorContext.NormalTexture, 2, ResourceBindingStageFlags.Pixel);
                device.SetPipelineState(shaders.GetPipelineState_Ndl(EffectProperties.BorderClamp));
            }
            else
            {
                device.SetPipelineState(shaders.GetPipelineState(EffectProperties.BorderClamp));
            }


            // The optional render state wraps only the projection draw, not the blit, and it is
            // popped after the framebuffer.
            if (EffectProperties.RenderState != null)
            {
                device.PushState(EffectProperties.RenderState);
            }
            device.DrawPoints(3, 0);
            device.PopFrameBuffer();

            if (EffectProperties.RenderState != null)
            {
                device.PopState();
            }
            // Clears slots 0 to 2, which hold the depth, input texture and normal bindings.
            device.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);


        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(blitShaders);

        }

        /// <summary>
        /// The layout must match the shader: a 64-byte matrix and a 16-byte color, then
        /// CameraDirection and maximumZ sharing one 16-byte row, with NormalAttenuationFactor last.
        /// </summary>
        private struct cbuffer
        {
            public Matrix projection;
            public Color4 borderColor;
            public Vector3 CameraDirection;
            public float maximumZ;
            public float NormalAttenuationFactor;
        }

        /// <summary>
        /// Nothing here is initialized, so the caller fills these fields before Apply; RenderState
        /// may be left null to skip the state push.
        /// </summary>
        public class Properties
        {
            public bool BorderClamp;
            public Color4 BorderColor;
            public Texture2dReadView InputTexture;
            public RenderState RenderState;

            public float MaximumZ;

            public Vector3 CameraDirection;
            public float NormalAttenuationFactor;

            public bool UseNormalTexture;
            public Matrix ProjectionMatrix;
        }
    }
}
