/*
 * Decodes a serialized pixel shader graph into GPU resources and binds them for drawing.
 * FromByteArray reads a ShaderGraphDataHeader, then the shader bytecode and hidden buffer bytes
 * whose sizes the header gives, and builds a PixelShaderGraphData from them. That object owns a
 * pixel shader, a HiddenBuffer with the hidden bytes in an immutable raw buffer, and a
 * NoiseHiddenBuffer holding the device's noise random buffer view. Attach binds both buffers at
 * the slots named in the header, while callers take the shader through the PixelShader property.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using DataStream = SharpDX.DataStream;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.ShaderGraph
{
    public sealed class HiddenBuffer : IDisposable
    {
        private readonly int slot;
        ImmutableRawBuffer rawBuffer;
        RawBufferReadView rawBufferReadView;

        public HiddenBuffer(Direct3D11GraphicsDevice graphicsDevice, byte[] data, int size, int slot)
        {
            this.slot = slot;
            // The array is pinned only for the create call so its address can't move while it is
            // read; the finally block frees the handle even if creation throws.
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // size bytes are read from the start of data, so size must not exceed data.Length.
                rawBuffer = graphicsDevice.ResourceFactory.CreateImmutableRawBuffer(size, handle.AddrOfPinnedObject(), new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.Readonly));
            }
            finally
            {
                handle.Free();
            }
            // Attach binds this read view, never the buffer itself.
            rawBufferReadView = rawBuffer.AcquireReadView();
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachBufferReadView(rawBufferReadView, slot, ResourceBindingStageFlags.BasicPipeline);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref rawBuffer);
            Utilities.SafeDispose(ref rawBufferReadView);
        }
    }

    public sealed class NoiseHiddenBuffer : IDisposable
    {
        private readonly int slot;
        StructuredBufferReadView readView;

        public NoiseHiddenBuffer(Direct3D11GraphicsDevice graphicsDevice,int slot)
        {
            this.slot = slot;
            // The view comes from the device's noise random buffer rather than from graph data;
            // only the slot differs per graph.
            readView = SeldaVik.Graphics.Direct3D11.Buffers.NoiseRandomBuffer.GetNoiseRandomBuffer(graphicsDevice);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachBufferReadView(readView, slot, ResourceBindingStageFlags.BasicPipeline);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref readView);
        }
    }

    public sealed class PixelShaderGraphData : IDisposable
    {
        PixelShaderResource pixelShader;
        HiddenBuffer HiddenBuffer;
        NoiseHiddenBuffer NoiseBuffer;

        public PixelShaderGraphData(Direct3D11GraphicsDevice device, ShaderGraphDataHeader header, Core.Graphics.ShaderByteCode byteCode, byte[] hiddenBufferData)
        {
            pixelShader = device.ResourceFactory.CreatePixelShader(byteCode);
            // The hidden buffer is sized to exactly the byte count read from the stream.
            HiddenBuffer = new HiddenBuffer(device, hiddenBufferData, hiddenBufferData.Length, header.HiddenBufferSlot);
            NoiseBuffer = new NoiseHiddenBuffer(device, header.NoiseBufferSlot);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            HiddenBuffer.Attach(graphicsContext);
            NoiseBuffer.Attach(graphicsContext);
        }

        public PixelShaderResource PixelShader
        {
            get
            {
                return pixelShader;
            }
        }

        /// <summary>
        /// Same layout as VertexShaderGraphData.FromByteArray: a ShaderGraphDataHeader, then the
        /// bytecode, then the hidden buffer data.
        /// </summary>
        public static PixelShaderGraphData FromByteArray(Direct3D11GraphicsDevice device, byte[] data)
        {
            unsafe
            {
                // Taking data[0] fails on a null or empty array, so data must hold at least a
                // header.
                fixed (byte* p = &data[0])
                {
                    // The stream wraps the pinned array without copying it and is valid only
                    // inside the fixed block; each read below copies its bytes out into a new
                    // array before the block ends.
                    DataStream s = new DataStream((IntPtr)p, data.Length, canRead: true, canWrite: true);
                    var header = s.Read<ShaderGraphDataHeader>();
                    // For example, a header giving 2048 bytecode bytes and 64 hidden bytes reads
                    // 2048 bytes right after the header as bytecode, then the following 64 bytes
                    // as hidden buffer data.
                    var shaderByteCode = s.ReadRange<byte>(header.ShaderByteCodeSize);
                    var hiddenBufferData = s.ReadRange<byte>(header.HiddenBufferSize);
                    return new PixelShaderGraphData(device, header, new Core.Graphics.ShaderByteCode(Core.Graphics.ShaderByteCodeType.PixelShader, shaderByteCode), hiddenBufferData);
                }
            }
        }

        public void Dispose()
        {
            pixelShader.DisposeIfNeeded();
            Utilities.SafeDispose(ref HiddenBuffer);
            Utilities.SafeDispose(ref NoiseBuffer);
        }
    }
}
