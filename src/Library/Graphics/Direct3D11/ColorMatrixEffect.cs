/*
 * Multiplies an image's colours by a 4x4 matrix through a compositing effect holder, with optional
 * masking and a dry/wet blend. Apply does all the work in one call. It transposes the matrix, sets
 * the main and mask pipeline states, writes the matrix into the holder's constant buffer, sets the
 * blend amount, renders, and returns the holder's read view.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX.Direct3D;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ColorMatrixEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private ColorMatrixShader shaders;
        private CompositingEffectHolder effectHolder;

        /// <summary>
        /// Holds the transposed matrix so it can be passed by ref to the buffer write.
        /// </summary>
        private Matrix inputMatrix;

        public ColorMatrixEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ColorMatrixShader>(() => new ColorMatrixShader(graphicsDevice), SchaderCollectionStorage.Default);

            var rtb = new ResourceBindingTableBuilder()
                .AddConstantBufferEntry(0, 1, ResourceBindingStageFlags.Pixel);

            // The holder's default buffer is sized for one SharpDX Matrix (16 floats), which
            // matches what Apply writes.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, rtb, "Color Matrix", Utilities.SizeOf<Matrix>());
        }

        public Texture2dReadView Apply(Texture2dReadView input,
            EffectUnitMaskProperties maskProperties,
            Matrix matrix,
            float dryWet)
        {
            // A null input yields null and leaves the holder untouched.
            if (input == null)
                return null;

            var context = this.graphicsDevice.GraphicsContext;

            // 전치행렬
            inputMatrix = Matrix.Transpose(matrix);

            // state
            var pipelineState = shaders.GetPipelineState();
            effectHolder.SetPipelineState(pipelineState);

            // Mask and dry/wet
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineStateMask());
            // The buffer receives the transpose of the caller's matrix, not the matrix as given.
            effectHolder.WriteDefaultBufferData<Matrix>(ref inputMatrix);
            effectHolder.SetDryWet(dryWet);

            // apply
            effectHolder.SetProperties(input, null, null);
            effectHolder.Apply(input);

            return effectHolder.ReadView;
        }

        public void Dispose()
        {
            effectHolder.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
