/*
 * Reads a particle system's current emit data through the device's graphics context. It splits
 * that data into four integer outputs: the emitted count and offset, and this frame's count and
 * start offset.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ReadEmitInfo
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        public ReadEmitInfo(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitinfo", "EmitInfo", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public void This(ParticleReader particleSystem, out int emitCount, out int emitOffset, out int thisFrameCount, out int thisFrameOffset) {
            // Without a particle system every output is zero, since all out parameters must be
            // assigned before returning.
            if (particleSystem == null) {
                emitCount = 0;
                emitOffset = 0;
                thisFrameCount = 0;
                thisFrameOffset = 0;
                return;
            }
            var data = particleSystem.GetEmitData(graphicsDevice.GraphicsContext);
            // Each emit data field is cast to int for its output.
            emitOffset = (int)data.EmitOffset;
            emitCount = (int)data.EmitCount;
            thisFrameCount = (int)data.ThisFrameCount;
            thisFrameOffset = (int)data.ThisFrameStartOffset;
        }
    }
}
