/*
 * Tone maps an HDR input into an 8-bit RGBA output. Apply draws a luminance map of the input into
 * a cached R16 target and registers it with the processor context as a shared resource. It then
 * fills the Settings constant buffer from EffectProperties and draws the tonemap pass into the
 * output framebuffer. The input stays bound in pixel slot 0 for both draws.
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
    public class TonemapUnit : IScenePostProcessorUnit, IDisposable
    {
        public Properties EffectProperties { get; private set; }

        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer constantBuffer;

        private TonemapShaders shaders;

        private ScenePostProcessorUnitDescriptor descriptor;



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
                return "Tonemap";
            }
        }

        public TonemapUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;


            // Sized for Settings, which Apply fills field by field from Properties.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory
                 .CreateShaderCollection(() => new TonemapShaders(this.graphicsDevice), SchaderCollectionStorage.Default);


            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.Tonemap;
            // Asks the pipeline for an R8G8B8A8_UNorm output target for this unit.
            descriptor.CustomOutputFormat = Format.R8G8B8A8_UNorm;

            EffectProperties = new Properties();

        }

        /// <summary>
        /// Uploaded as raw bytes: eleven consecutive floats, 44 bytes, whose order must match the
        /// shader's constant buffer.
        /// </summary>
        public struct Settings
        {
            public float shoulderStrength;
            public float linearStrength;
            public float linearAngle;
            public float toeStrength;
            public float toeNumerator;
            public float toeDenominator;
            public float linearWhitePointValue;
            public float exposureBias;
            public float InverseGamma;
            public float Keying;
            public float Average;
        };

        /// <summary>
        /// Mirrors the fields of Settings and adds defaults; because Settings is rebuilt on every
        /// call, a change here applies on the next Apply.
        /// </summary>
        public class Properties
        {
            public float shoulderStrength = 0.23f;
            public float linearStrength = 0.33f;
            public float linearAngle = 0.1f;
            public float toeStrength = 0.2f;
            public float toeNumerator = 0.01f;
            public float toeDenominator = 0.3f;
            public float linearWhitePointValue = 2.0f;
            public float exposureBias = 2.0f;
            public float InverseGamma = 0.45f;
            public float Keying = 0.25f;
            public float Average = 0.5f;
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var device = graphicsDevice.GraphicsContext;
            device.AttachNullLayout(PrimitiveTopology.TriangleList);
            device.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);


            var cache = graphicsDevice.ResourceCache;

            //luminanceMapTarget R16_Float
            var luminanceTarget = cache.LockRenderTarget(new RenderTargetDesc
            {

                Format = Format.R16_Float,
                MipChain = false,
                Size = input.Size

            });

            //---------------------------------
            // Luminance
            //

            device.PushFrameBuffer(FrameBufferView.FromRenderViews(new Texture2dRenderView[] { luminanceTarget.Resource.RenderView }));
            // This draw happens before the constant buffer is attached and written further down.
            device.SetPipelineState(shaders.GetPipelineState_Luminance_Map());
            device.DrawPoints(3, 0);
            device.PopFrameBuffer();

            // Registered under HdrLuminanceMap so that other units can look the map up through the
            // context.
            processorContext.RegisterSharedResource(ScenePostProcessorSharedResourceKind.HdrLuminanceMap, luminanceTarget);

            device.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            // Rebuilt on every call, copying each of the eleven Properties fields into the
            // matching Settings field.
            Settings settings = new Settings
            {

                Average = EffectProperties.Average,
                InverseGamma = EffectProperties.InverseGamma,
                Keying = EffectProperties.Keying,
                linearAngle = EffectProperties.linearAngle,
                linearStrength = EffectProperties.linearStrength,
                linearWhitePointValue = EffectProperties.linearWhitePointValue,
                shoulderStrength = EffectProperties.shoulderStrength,
                toeDenominator = EffectProperties.toeDenominator,
                toeNumerator = EffectProperties.toeNumerator,
                toeStrength = EffectProperties.toeStrength,
                exposureBias = EffectProperties.exposureBias

            };

            // Written after the buffer is attached to slot 0 and before the tonemap draw that uses
            // it.
            device.WriteConstantBuffer(constantBuffer, ref settings);
            device.PushFrameBuffer(outputFrameBuffer);

            //---------------------------------
            // Tonemap
            //
            device.SetPipelineState(shaders.GetPipelineState());
            // Draws into the output framebuffer, whose format the descriptor requested.
            device.DrawPoints(3, 0);

            device.PopFrameBuffer();
            // Unbinds the input from pixel slot 0 once both draws have been issued.
            device.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

    }
}
