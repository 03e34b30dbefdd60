/*
 * Applies 3D iqNoise to a structured buffer on the GPU. Apply packs the noise settings into an
 * iqNoiseProcessor3d.cbData value, assigns it to the processor, runs the processor on the input,
 * and returns a read view of the result buffer. The flow matches the 2D node except for the
 * Vector3 frequency and offset. Shaders of type iqNoiseBufferShaders come from the device's
 * factory and are released in Dispose.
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
    public class iqNoise3dProcessorNode : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private iqNoiseProcessor3d processor;
        private iqNoiseBufferShaders shaders;

        public iqNoise3dProcessorNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) { throw new ArgumentNullException("graphicsDevice"); }
            this.graphicsDevice = graphicsDevice;

            // Obtained once per node and passed to the processor.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<iqNoiseBufferShaders>(SchaderCollectionStorage.Default);
            this.processor = new iqNoiseProcessor3d(this.graphicsDevice, this.shaders);

        }

        [Metadata("flt.library.graphics.direct3d11.processors.iqnoise3d", "iqNoise3d", "Direct3D11", SubCategory = "Buffer", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView Apply(StructuredBufferReadView input,
                                             [Default(5f)]Vector3 frequency,
                                             Vector3 offset,
                                             [Default(1f)]float strength,
                                             [Default(1f)]float power,
                                             float valueOffset,
                                             float minValue = -1,
                                             float maxValue = 1)
        {
            // A null input buffer yields null without touching the processor.
            if (input == null) { return null; }

            // The settings block is rebuilt on every call, so every field comes from this call's
            // arguments. The defaults are a frequency of 5, strength and power of 1, and a range
            // from -1 to 1.
            var data = new iqNoiseProcessor3d.cbData
            {
                frequency = frequency,
                maxValue = maxValue,
                minValue = minValue,
                offset = offset,
                power = power,
                strength = strength,
                valueOffset = valueOffset
            };
            // Data is assigned before Apply so this run uses the new settings.
            this.processor.Data = data;

            this.processor.Apply(input);
            // The result is read after Apply so it reflects this call's input and settings.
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
