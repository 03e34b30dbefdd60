using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SeldaVik.Core.Maths.Generators;

namespace SeldaVik.Graphics.Direct3D11.Buffers
{
    /// <summary>
    /// One immutable table of random values per device, shared by the shader graphs that sample
    /// noise. Each call returns a new read view on it, which the caller disposes.
    /// </summary>
    [ComVisible(false)]
    public static class NoiseRandomBuffer
    {
        private const int Count = 65536;

        private static readonly ConditionalWeakTable<Direct3D11GraphicsDevice, ImmutableStructuredBuffer> buffers = new ConditionalWeakTable<Direct3D11GraphicsDevice, ImmutableStructuredBuffer>();

        public static StructuredBufferReadView GetNoiseRandomBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            var buffer = buffers.GetValue(graphicsDevice, device =>
            {
                var data = RandomGenerator.GenerateFloat(Count, 0, 1f);
                return device.ResourceFactory.CreateImmutableStructuredBuffer(data, data.Length);
            });
            return buffer.AcquireReadView();
        }
    }
}
