/*
 * Wraps a SplineEmitter that reads spline control points from a structured buffer. Each call to
 * This assigns the buffer, fills the emitter's Data block with counts, color, id, UV range and
 * transform, and returns the same emitter. Dispose releases it.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class SplineEmitterNode : System.IDisposable
    {
        private SeldaVik.Graphics.Direct3D11.Particles.SplineEmitter emitter;

        public SplineEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new SeldaVik.Graphics.Direct3D11.Particles.SplineEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.spline", "SplineEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, StructuredBufferReadView inputBuffer, int SplineCount, int ControlPointPerSpline,
                                    Matrix transform, [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, 
                                        [Default(new float[] { 1, 1, 1 })] Vector3 VelocityScale,
                                        [Default(32)] int EmitCount, int RandomOffset, float minUv, float maxUv,
                                            Texture2dReadView texture, int emitterID
                                        )
        {
            emitter.Enabled = enabled;
            emitter.SplineBuffer = inputBuffer;

            // The Data fields are written one by one, so each of them is refreshed on every call.
            emitter.Data.BaseColor = baseColor;
            emitter.Data.ControlPointPerSpline = ControlPointPerSpline;
            emitter.Data.EmitterID = emitterID;
            // inverseRangeUV receives the plain difference maxUv - minUv; for example, 0.2 and 0.8
            // give 0.6, and equal values give 0.
            emitter.Data.inverseRangeUV = maxUv - minUv;
            emitter.Data.minUV = minUv;
            emitter.Data.ParticleEmitterCount = EmitCount;
            emitter.Data.RandomOffset = RandomOffset;
            emitter.Data.SplineCount = SplineCount;
            // The transform is stored transposed, so Data.Transform is the transpose of the input
            // matrix.
            emitter.Data.Transform = Matrix.Transpose(transform);
            emitter.Data.VelocityScale = VelocityScale;

            return emitter;
        }

    }
}
