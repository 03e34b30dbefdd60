/*
 * Applies a 4x4 colour matrix as one pixel-shader pass in the effect chain. The constructor
 * creates a constant buffer sized for one Matrix and gets a shader collection from the device's
 * factory. Apply chooses the masked or unmasked pipeline state and uploads the matrix to pixel
 * constant slot 0. EffectProcessorContext then binds the input to texture slot 0 and draws.
 * Dispose frees the buffer and hands the shaders back to the factory.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics
{
    [ComVisible(false)]
    public class ColorMatrixEffectUnit : IEffectUnit, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        ColorMatrixShader shaders;
        DynamicConstantBuffer constantBuffer;

        /// <summary>
        /// Left at default values, so RequiresMipChain is false and ClearColor is null.
        /// EffectProcessorContext therefore neither builds a mip chain nor clears the target before
        /// this pass.
        /// </summary>
        EffectUnitDescriptor descriptor;
        public EffectUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        /// <summary>
        /// Only the constructor assigns the Properties object. Callers change its fields in place,
        /// and Apply reads them on the next pass.
        /// </summary>
        public Properties EffectProperties { get; private set; }

        public ColorMatrixEffectUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // The factory receives a creation delegate rather than a built instance. Dispose hands
            // the result back through Release.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new ColorMatrixShader(graphicsDevice));
            this.descriptor = new EffectUnitDescriptor();
            this.EffectProperties = new Properties();
        }

        /// <summary>
        /// Same mask order as the other units: local first, then global with UseMask, then the
        /// unmasked shader.
        /// </summary>
        public void Apply(IEffectProcessorContext processorContext, Texture2dReadView input)
        {
            Direct3D11GraphicsContext gctx = graphicsDevice.GraphicsContext;
            if(EffectProperties.MaskProperties.UseLocalMask)
            {
                // ApplyCustomMask flags the context, which rebinds the global mask to slot 32
                // after this unit's draw.
                processorContext.ApplyCustomMask(EffectProperties.MaskProperties.LocalMask);
                gctx.SetPipelineState(shaders.GetPipelineStateMask());
            }else if( processorContext.MaskTexture != null && EffectProperties.MaskProperties.UseMask)
            {
                gctx.SetPipelineState(shaders.GetPipelineStateMask());
            }
            else
            {
               gctx.SetPipelineState(shaders.GetPipelineState());
            }
            
            // A copy is transposed before upload so the stored ColorMatrix stays unchanged, and
            // the shader receives the layout it expects.
            Matrix transPosedMat = EffectProperties.ColorMatrix;
            transPosedMat.Transpose();
            // The matrix is written on every Apply, so a changed ColorMatrix is used from the next
            // pass on.
            gctx.WriteConstantBuffer<Matrix>(constantBuffer, ref transPosedMat);
            // Slot 0 is used by this unit. The processor context binds the output size to slot 9
            // and dry/wet to slot 10, so those slots are not overwritten.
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
            /// Starting from the identity leaves colours unchanged until the matrix is set.
            /// </summary>
            public Matrix ColorMatrix = Matrix.Identity;
            public EffectUnitMaskProperties MaskProperties = new EffectUnitMaskProperties();
        }
    }
}
