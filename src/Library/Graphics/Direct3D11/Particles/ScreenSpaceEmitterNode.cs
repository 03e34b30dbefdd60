/*
 * Wraps a ScreenSpaceEmitter. Each call to This sets its enabled flag, its input, normal, depth
 * and custom id textures, and its camera. It then writes color, transform and id into bufferData
 * and returns the same emitter. Dispose releases it.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class ScreenSpaceEmitterNode : System.IDisposable
    {
        ScreenSpaceEmitter emitter;

        public ScreenSpaceEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new ScreenSpaceEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.screenspace", "ScreenSpaceEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, Camera camera, Matrix transform, [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor,
                                    Texture2dReadView inputTexture, Texture2dReadView normalTexture, Texture2dReadView depthTexture, Texture2dReadView customIdTexture, int emitterID
                                    )
        {
            emitter.Enabled = enabled;
            emitter.InputTexture = inputTexture;
            emitter.NormalTexture = normalTexture;
            emitter.DepthTexture = depthTexture;
            emitter.CustomIdTexture = customIdTexture;
            // Color, transform and id go into bufferData fields rather than emitter properties,
            // and the transform is stored as given, not transposed.
            emitter.bufferData.baseColor = baseColor;
            emitter.bufferData.Transform = transform;
            // emitterID is cast to uint, so in an unchecked context a negative id wraps; for
            // example, -1 becomes 4294967295.
            emitter.bufferData.EmitterID = (uint)emitterID;

            // The camera may be null here; no fallback is applied at this point.
            emitter.camera = camera;
            return emitter;
        }
        
    }
}
