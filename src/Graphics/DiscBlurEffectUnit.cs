/*
 * Applies a disc blur as one pixel-shader pass. Apply chooses the masked or unmasked pipeline
 * state. It then writes the input's pixel size and BlurSize into a Vector4 at pixel constant slot
 * 0. EffectProcessorContext then binds the input to texture slot 0 and draws into its write
 * target. The default descriptor asks for no mip chain and no clear. Dispose frees the buffer and
 * releases the shader collection to the factory.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics
{
    [ComVisible(false)]
    public class DiscBlurEffectUnit : IEffectUnit, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DiscBlurShaders shaders;
        DynamicConstantBuffer constantBuffer;

        EffectUnitDescriptor descriptor;
        public EffectUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public Properties EffectProperties { get; private set; }

        public DiscBlurEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            // Sized for exactly one Vector4, the only value Apply writes into it.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new DiscBlurShaders(graphicsDevice));
            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }


        /// <summary>
        /// Mask selection follows the same local, then global, then none order.
        /// </summary>
        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext gctx = graphicsDevice.GraphicsContext;
            if (EffectProperties.MaskProperties.UseLocalMask)
            {
                // Sets the context's flag so the global mask is rebound to slot 32 once this pass
                // has drawn.
                processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
                gctx.SetPipelineState(shaders.GetPipelineStateMask());
            }
            else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
            {
                gctx.SetPipelineState(shaders.GetPipelineStateMask());
            }
            else
            {
                gctx.SetPipelineState(shaders.GetPipelineState());
            }

            // Packs the input size in pixels, the blur size, and a constant 1 into slot 0.
            // Example: 1280x720 with BlurSize 4 gives (1280, 720, 4, 1).
            Vector4 parameters = new Vector4(input.Size.Width,input.Size.Height, EffectProperties.BlurSize, 1f);

            // The size comes from the input view, not from the output size the context writes to
            // slot 9, so the blur follows the source texture's dimensions.
            gctx.WriteConstantBuffer<Vector4>(constantBuffer, ref parameters);
            gctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }


        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public class Properties
        {
            /// <summary>
            /// Stays at 0 unless it is set.
            /// </summary>
            public float BlurSize;
            /// <summary>
            /// A new instance has UseMask false, so the unmasked pipeline runs until masking is
            /// turned on.
            /// </summary>
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
