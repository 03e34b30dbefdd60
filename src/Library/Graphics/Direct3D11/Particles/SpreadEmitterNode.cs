/*
 * Wraps a SpreadEmitter fed with per-particle position, velocity and color spreads. Each call to
 * This hands the three spreads and the enabled flag to the same emitter and returns it, and
 * Dispose releases it.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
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
    public class SpreadEmitterNode : System.IDisposable 
    {
        private SpreadEmitter emitter; 

        public SpreadEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new SpreadEmitter(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.spread", "SpreadEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled,Spread<Vector3> position, Spread<Vector3> velocity, [Default(new    float[] {1,1,1,1})]Spread<Color4> color)
        {
            emitter.Enabled = enabled;
            // The spreads are assigned as they arrive, with no check that their slice counts
            // match. Color defaults to (1, 1, 1, 1).
            emitter.Position = position;
            emitter.Velocity = velocity;
            emitter.Color = color;
            return emitter;
            
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }
    }
}
