/*
 * Wraps the GPU resources a vertex shader graph needs. These are the shader, a geometry binding
 * context made from its byte code, and a hidden buffer and a noise buffer, each bound at slots the
 * header gives. FromByteArray parses a packed blob laid out as a header, then the shader byte
 * code, then the hidden buffer bytes. The sizes of the last two come from the header. Attach binds
 * both buffers to a graphics context, and Dispose releases the shader and the two buffers.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;

namespace SeldaVik.Runtime.ShaderGraph
{
    public sealed class VertexShaderGraphData : IDisposable
    {
        private VertexShaderResource vertexShader;
        private HiddenBuffer HiddenBuffer;   
        private NoiseHiddenBuffer NoiseBuffer;     
        private GeometryBindingContext bindingContext;

        public VertexShaderGraphData(Direct3D11GraphicsDevice device, ShaderGraphDataHeader header, ShaderByteCode byteCode, byte[] hiddenBufferData)
        {
            bindingContext = device.CreateGeometryBindingContext(byteCode.Data);
            vertexShader = device.ResourceFactory.CreateVertexShader(byteCode);
            // The hidden buffer is sized from the data's own length and bound at the header's
            // slot.
            HiddenBuffer = new HiddenBuffer(device, hiddenBufferData, hiddenBufferData.Length, header.HiddenBufferSlot);
            NoiseBuffer = new NoiseHiddenBuffer(device, header.NoiseBufferSlot);
        }

        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            HiddenBuffer.Attach(graphicsContext);
            NoiseBuffer.Attach(graphicsContext);
        }

        public VertexShaderResource VertexShader
        {
            get { return vertexShader; }
        }

        public GeometryBindingContext BindingContext
        {
            get { return bindingContext; }
        }

        public static VertexShaderGraphData FromByteArray(Direct3D11GraphicsDevice device, byte[] data)
        {
            unsafe
            {
                // Pins the array so DataStream can read it through a raw pointer; an empty array
                // throws at data[0].
                fixed (byte* p = &data[0])
                {
                    DataStream s = new DataStream((IntPtr)p, data.Length, canRead: true, canWrite: true);
                    // Each read advances the stream, so the header, byte code and hidden data must
                    // be read in this exact order.
                    var header = s.Read<ShaderGraphDataHeader>();

                    var shaderByteCode = s.ReadRange<byte>(header.ShaderByteCodeSize);
                    var hiddenBufferData = s.ReadRange<byte>(header.HiddenBufferSize);
                    return new VertexShaderGraphData(device, header, new ShaderByteCode(ShaderByteCodeType.VertexShader, shaderByteCode), hiddenBufferData);
                }
            }
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.DisposeIfNeeded(vertexShader);
            SeldaVik.Core.Utilities.SafeDispose(ref HiddenBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref NoiseBuffer);
        }
    }
}
