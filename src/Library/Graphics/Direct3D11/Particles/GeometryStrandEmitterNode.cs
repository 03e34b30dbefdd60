/*
 * Holds one GeometryStrandEmitter for the node's lifetime. On each call to This it writes every
 * input onto that emitter, including the strand shape settings, and returns the same instance.
 * Dispose releases the emitter.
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
    public class GeometryStrandEmitterNode : System.IDisposable
    {
        private GeometryStrandEmitter emitter;

        public GeometryStrandEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new GeometryStrandEmitter(graphicsDevice);
        } 

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometrystrand", "GeometryStrandEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, SeldaVik.Graphics.Direct3D11.Geometry geometry, Matrix transform, 
                                        [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, 
                                        GeometryStrandEmitter.EmitMode emitMode, [Default(32)] int fixedEmitCount,                                          
                                        [Default(8)] int strandResolution, [Default(0.1f)] float strandStepSize,
                                        [Default(1f)] float directionToNormal, [Default(new float[] { 0, -1, 0 })] Vector3 fixedDirection,
                                        bool pinFirst, bool Randomize, int RandomSeed,
                                        Texture2dReadView texture, int emitterID
                                        )
        {
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;

            emitter.EmitterID = emitterID;

            // Randomize and RandomSeed are passed through unchanged to Randomize and Seed.
            emitter.Randomize = Randomize;
            emitter.Mode = emitMode;
            emitter.Seed = RandomSeed;
            emitter.FixedEmitCount = fixedEmitCount;

            // strandStepSize is stored as StrandDistance and pinFirst as Pin, so the emitter-side
            // names differ from the node inputs.
            emitter.StrandDistance = strandStepSize;
            emitter.StrandResolution = strandResolution;
            emitter.Pin = pinFirst;
            // directionToNormal and fixedDirection are assigned directly to fields of the emitter.
            emitter.directionToNormal = directionToNormal;
            emitter.fixedDirection = fixedDirection;
            return emitter;
        }

    }
}
