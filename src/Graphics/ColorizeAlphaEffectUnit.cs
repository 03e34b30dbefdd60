/*
 * Configures one colorize pass in the effect chain. It owns a dynamic constant buffer and a shader
 * collection for its whole lifetime. On each Apply it picks a masked or unmasked pipeline variant
 * from the PreGray and SetLuminanceAsAlpha flags, then uploads Color and binds it at pixel-shader
 * constant slot 0. Callers set the fields of EffectProperties before Apply runs, and the processor
 * context then binds the input and draws. Dispose frees the buffer and hands the shaders back to
 * the factory.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics
{
    [ComVisible(false)]
    public class ColorizeAlphaEffectUnit : IEffectUnit, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        ColorizeAlphaShaders shaders;
        DynamicConstantBuffer constantBuffer;

        private EffectUnitDescriptor descriptor;
        public EffectUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }


        public Properties EffectProperties { get; private set; }

        public ColorizeAlphaEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            // The shader collection comes from the device's factory through a creation callback,
            // so Dispose returns it with Release instead of disposing it.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new ColorizeAlphaShaders(graphicsDevice));
            // A default descriptor requests no mip chain and leaves ClearColor null, so the
            // processor context neither builds mips nor clears the target for this unit.
            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext gctx = graphicsDevice.GraphicsContext;
            // The local mask wins here: ApplyCustomMask binds it, and the context rebinds the
            // global mask after the pass. In Local mode with a null LocalMask, the next branch
            // still uses the global mask when one is bound and UseMask is set.
            if (EffectProperties.MaskProperties.UseLocalMask)
            {
                processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
                gctx.SetPipelineState(shaders.GetPipelineStateMask(EffectProperties.PreGray, EffectProperties.SetLuminanceAsAlpha));
            }
            else if (processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
            {
                gctx.SetPipelineState(shaders.GetPipelineStateMask(EffectProperties.PreGray, EffectProperties.SetLuminanceAsAlpha));
            }
            else
            {
                gctx.SetPipelineState(shaders.GetPipelineState(EffectProperties.PreGray, EffectProperties.SetLuminanceAsAlpha));
            }

            // Color is a field rather than a property, which is what lets it be passed by ref.
            gctx.WriteConstantBuffer<Color4>(constantBuffer, ref EffectProperties.Color);
            gctx.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public class Properties
        {
            public bool PreGray;
            public bool SetLuminanceAsAlpha;
            public Color4 Color;
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
