/*
 * Multiplies two float structured buffers on the GPU through MultiplyFloatOperations and returns a
 * read view of the processor's result buffer. Shaders come from the device's shader collection
 * factory and are released in Dispose after the processor that uses them.
 */
using System;

using SharpDX;
using Buffer = SharpDX.Direct3D11.Buffer;

using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MultiplyFloatProcessorNode : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private MultiplyFloatOperations processor;
        private SimpleFloatOpsShaders shaders;

        public MultiplyFloatProcessorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;

            // Obtained once and passed to the processor, which uses them for every Apply.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SimpleFloatOpsShaders>(SchaderCollectionStorage.Default);
            this.processor = new MultiplyFloatOperations(this.graphicsDevice, this.shaders);

        }
        [Metadata("flt.library.graphics.direct3d11.processors.multiplybuffer", "*", "Direct3D11", SubCategory = "Buffer.Value", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView Apply(StructuredBufferReadView input1, StructuredBufferReadView input2)
        {
            // If either input is missing, no GPU work is done and the output is null.
            if (input1 == null) { return null; }
            if (input2 == null) { return null; }

            // Apply runs before Result is read, so the returned view belongs to this call's
            // computation.
            this.processor.Apply(input1, input2);
            return this.processor.Result.ReadView;
        }
        public void Dispose()
        {
            // The processor is disposed before its shaders are released.
            Core.Utilities.SafeDispose(ref this.processor);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }

    }
}
