/*
 * Owns one GeometryFaceEmitter created on the given device, reconfigures it from the node inputs
 * on each call to This, and hands back that same instance. Dispose releases it when the node goes
 * away.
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
    public class GeometryFaceEmitterNode : System.IDisposable
    {
        private GeometryFaceEmitter emitter;

        public GeometryFaceEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new GeometryFaceEmitter(graphicsDevice);
        } 

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometryface", "GeometryFaceEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, SeldaVik.Graphics.Direct3D11.Geometry geometry, Matrix transform,
                                         [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, [Default(new float[] { 1, 1, 1 })] Vector3 normalToVelocityScale,
                                        Texture2dReadView texture, int emitterID, int baryCentricOffset)
        {
            emitter.Enabled = enabled;
            emitter.Geometry = geometry;
            emitter.Transform = transform;
            emitter.BaseColor = baseColor;
            emitter.InputTexture = texture;

            // normalToVelocityScale feeds the emitter's VelocityScale.
            emitter.VelocityScale = normalToVelocityScale;
            emitter.EmitterID = emitterID;
            
            // baryCentricOffset is passed through unchanged to BarycentricOffset, with no range
            // check here.
            emitter.BarycentricOffset = baryCentricOffset;
            return emitter;
        }

    }
}
