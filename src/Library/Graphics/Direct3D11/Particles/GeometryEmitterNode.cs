/*
 * Wraps one GeometryEmitter as a graph node. The constructor builds the emitter on the given
 * device, and each call to This copies every input onto that same emitter and returns it as an
 * IParticleEmitter. Dispose releases the emitter. Because the instance is reused, values set on
 * one call stay in place until the next call overwrites them.
 */
using SeldaVik.Core.Attributes;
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
    public class GeometryEmitterNode : System.IDisposable
    {
        private GeometryEmitter emitter;

        public GeometryEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new GeometryEmitter(graphicsDevice);
        } 

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometry", "GeometryEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This(
                                        [Default(true)] bool enabled, SeldaVik.Graphics.Direct3D11.Geometry geometry, Matrix transform, 
                                         [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, [Default(new float[] { 1, 1, 1 })] Vector3 normalToVelocityScale, 
                                        GeometryEmitter.EmitMode emitMode, [Default(32)] int fixedEmitCount, bool Randomize, int RandomSeed, 
                                        Texture2dReadView texture, int emitterID
                                        )
        {
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;

            // The normalToVelocityScale input is stored as VelocityScale.
            emitter.VelocityScale = normalToVelocityScale;
            emitter.EmitterID = emitterID;

            emitter.Randomize = Randomize;
            emitter.Mode = emitMode;
            emitter.Seed = RandomSeed;
            emitter.FixedEmitCount = fixedEmitCount;
            
            return emitter;
        }

    }
}
