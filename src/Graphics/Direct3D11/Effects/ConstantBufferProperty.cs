/*
 * Adapters that copy a pin's current value into a constant buffer at a fixed location. One writes
 * the value as it is. The other first maps it through a delegate, for example when the pin's type
 * differs from the shader's data type. Both expose WritePart through IConstantBufferProperty, so a
 * caller can refresh a list of mixed slices the same way.
 */
namespace SeldaVik.Graphics.Direct3D11.Effects
{
    using SeldaVik.Core;
    using System;

    // Define a helper type that represents a slice in a constant buffer.
    // This handles reading/writing a particular variable.
    public class ConstantBufferProperty<T> : IConstantBufferProperty where T : struct
    {
        readonly IDataSink<T> input;
        readonly UnmanagedDynamicConstantBuffer buffer;
        /// <summary>
        /// Location passed to the buffer's Write and fixed at construction.
        /// </summary>
        readonly int location;

        public ConstantBufferProperty(
            IDataSink<T> input,
            UnmanagedDynamicConstantBuffer buffer,
            int location)
        {
            this.buffer = buffer;
            this.location = location;
            this.input = input;
        }

        public void WritePart()
        {
            // The value is copied to a local because Write takes it by ref, and an interface
            // property cannot be passed by ref.
            var value = input.Value;
            this.buffer.Write(this.location, ref value);
        }
    }

    /// <summary>
    /// Used when the pin type differs from the shader's data type; the converter bridges the two.
    /// </summary>
    public class ConstantBufferPropertyWithConverter<TPin, TData> : IConstantBufferProperty
        where TPin : struct where TData : struct
    {
        readonly IDataSink<TPin> input;
        readonly UnmanagedDynamicConstantBuffer buffer;
        readonly int location;
        readonly Func<TPin, TData> converter;

        public ConstantBufferPropertyWithConverter(
            IDataSink<TPin> input, Func<TPin, TData> converter,
            UnmanagedDynamicConstantBuffer buffer,
            int location)
        {
            this.buffer = buffer;
            this.location = location;
            this.input = input;
            this.converter = converter;
        }

        public void WritePart()
        {
            // The converter runs on every write, and TData, not TPin, decides what is stored at
            // location.
            var value = converter(input.Value);
            this.buffer.Write(this.location, ref value);
        }
    }
}
