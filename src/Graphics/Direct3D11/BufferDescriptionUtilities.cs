using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Buffer descriptions shared by the buffer classes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BufferDescriptionUtilities
    {
        /// <summary>
        /// Dynamic buffers are written by the CPU, staging buffers read and written; others are
        /// GPU only.
        /// </summary>
        public static CpuAccessFlags CpuAccess(ResourceUsage usage)
        {
            switch (usage)
            {
                case ResourceUsage.Dynamic:
                    return CpuAccessFlags.Write;
                case ResourceUsage.Staging:
                    return CpuAccessFlags.Read | CpuAccessFlags.Write;
                default:
                    return CpuAccessFlags.None;
            }
        }

        /// <summary>
        /// Constant buffers are bound in whole 16-byte registers, so the size is rounded up to a
        /// multiple of 16; for example 20 bytes become 32.
        /// </summary>
        public static BufferDescription ConstantBuffer(int size, ResourceUsage usage)
        {
            return new BufferDescription
            {
                SizeInBytes = (size + 15) & ~15,
                BindFlags = BindFlags.ConstantBuffer,
                CpuAccessFlags = CpuAccess(usage),
                OptionFlags = ResourceOptionFlags.None,
                StructureByteStride = 0,
                Usage = usage,
            };
        }

        /// <summary>
        /// A buffer that allows raw (byte address) views. Raw views address whole 32-bit words, so
        /// the size is rounded up to a multiple of 4. The read flags and write mode of the binding
        /// give the bind flags; an indirect argument buffer also gets that option.
        /// </summary>
        public static BufferDescription DefaultRawBuffer(int size, RawBufferBinding binding, ResourceUsage usage)
        {
            var bindFlags = BindFlags.None;
            if ((binding.ReadFlags & RawBufferReadFlags.VertexBuffer) != 0)
                bindFlags |= BindFlags.VertexBuffer;
            if ((binding.ReadFlags & RawBufferReadFlags.IndexBuffer) != 0)
                bindFlags |= BindFlags.IndexBuffer;
            if ((binding.ReadFlags & RawBufferReadFlags.ShaderView) != 0)
                bindFlags |= BindFlags.ShaderResource;
            if (binding.WriteMode == RawBufferWriteMode.StreamOutput)
                bindFlags |= BindFlags.StreamOutput;
            else if (binding.WriteMode == RawBufferWriteMode.UnorderedView)
                bindFlags |= BindFlags.UnorderedAccess;

            var optionFlags = ResourceOptionFlags.BufferAllowRawViews;
            if ((binding.ReadFlags & RawBufferReadFlags.IndirectArgument) != 0)
                optionFlags |= ResourceOptionFlags.DrawIndirectArguments;

            return new BufferDescription
            {
                SizeInBytes = (size + 3) & ~3,
                BindFlags = bindFlags,
                CpuAccessFlags = CpuAccess(usage),
                OptionFlags = optionFlags,
                StructureByteStride = 0,
                Usage = usage,
            };
        }
    }
}
