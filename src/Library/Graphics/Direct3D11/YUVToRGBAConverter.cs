/*
 * Converts packed YUV textures to RGBA in one pixel-shader pass, for 4:2:2 and 4:4:4 layouts. Each
 * layout has a Prepare and an Apply. Prepare sets the output size and binds the input at pixel
 * slot 0; Apply picks that layout's pipeline, binds the table, runs the pass and unbinds. The
 * Prepare and Apply used must match the same layout, since Apply only reads the size and view that
 * Prepare stored. The result is read through Result.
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
    public class YUVToRGBAConverter : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private YUVToRGBAShaders shaders;
        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;

        public Texture2dReadView Result { get { return effectHolder.ReadView; } }



        public YUVToRGBAConverter(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new YUVToRGBAShaders(graphicsDevice), SchaderCollectionStorage.Default);

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // The table has only one shader resource slot; this conversion binds no sampler or
            // constant buffer.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        public void Prepare422(Texture2dReadView input)
        {
            // The 4:2:2 output is twice as wide as the input texture, so 960x1080 becomes
            // 1920x1080, with the height unchanged.
            var size = input.Size;
            size.Width *= 2;

            effectHolder.SetProperties(size, null);
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        public void Prepare444(Texture2dReadView input)
        {
            // 4:4:4 keeps the input size, giving one output pixel per input texel.
            effectHolder.SetProperties(input.Size, null);
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        public void Apply_422(Direct3D11GraphicsContext graphicsContext)
        {
            // state
            var pipelineState = shaders.GetPipelineState_422();
            graphicsContext.SetPipelineState(pipelineState);

            // srv
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            // apply
            effectHolder.Apply(graphicsContext);

            // detach
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }

        public void Apply_444(Direct3D11GraphicsContext graphicsContext)
        {
            // state
            var pipelineState = shaders.GetPipelineState_444();
            graphicsContext.SetPipelineState(pipelineState);

            // srv
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            // apply
            effectHolder.Apply(graphicsContext);

            // detach
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }

        public void Dispose()
        {
            effectHolder.Dispose();
            resourceTable.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
