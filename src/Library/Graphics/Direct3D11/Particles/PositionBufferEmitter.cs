/*
 * Exposes a BufferPositionEmitter that emits from a caller-supplied structured buffer of
 * positions. The emitter is reconfigured on each call to This and released in Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class PositionBufferEmitter : System.IDisposable
    {        
        private BufferPositionEmitter emitter;

        public PositionBufferEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new BufferPositionEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.positionbuffer", "PositionBufferEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(StructuredBufferReadView positionBuffer, bool useFullBuffer = true, int customCount = 0)
        {
            emitter.EmitPositionBuffer = positionBuffer;
            // With useFullBuffer, the count is set to null instead of a number and customCount is
            // ignored. Otherwise customCount is used as given, with no check against the buffer
            // size; for example, 0 stays 0.
            if (useFullBuffer)
            {
                emitter.EmitCount = null;
            }
            else
            {                
                emitter.EmitCount = customCount;
            }
            return emitter;
        }
        
    }
}
