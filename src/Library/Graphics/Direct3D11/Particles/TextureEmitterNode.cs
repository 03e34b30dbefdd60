/*
 * Wraps a TextureEmitter that filters an input texture by a color weight and a reference range.
 * Each call to This fills the emitter's constant data, with the whole texture as the region of
 * interest and the transform stored transposed. It then chooses an emit offset: the custom one if
 * requested, otherwise a new random value from the node's own Random.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class TextureEmitterNode : System.IDisposable
    {
        
        private TextureEmitter emitter;

        /// <summary>
        /// One Random per node, so offsets vary across calls without reseeding.
        /// </summary>
        Random r = new Random();
        public TextureEmitterNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new TextureEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.texture", "TextureEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, [Default(32)] int maxEmitCount,
            Texture2dReadView texture, Matrix transform, [Default(new float[] { 1, 1, 1, 1 })] Color4 filterColorWeight,
            float minimumReferenceValue=0.5f, float maxmimumReferenceValue=1f,
            bool useCustomEmitOffset=false, int customEmitOffset=0, int emitterID=0)
        {
            emitter.Enabled = enabled;
                       
            emitter.cbFilterData.Transform = Matrix.Transpose(transform);
            
            // The region starts at (0, 0) and spans the texture's width and height; for example, a
            // 640 by 480 texture gives (0, 0, 640, 480). With no texture, Z and W keep the values
            // from an earlier call.
            emitter.cbFilterData.RegionOfInterest.X = 0;
            emitter.cbFilterData.RegionOfInterest.Y = 0;
            if (texture != null)
            {
                emitter.cbFilterData.RegionOfInterest.Z = texture.Size.Width;
                emitter.cbFilterData.RegionOfInterest.W = texture.Size.Height;
            }
            emitter.cbFilterData.ColorWeight = filterColorWeight;
            emitter.cbFilterData.MinimumRefValue = minimumReferenceValue;
            emitter.cbFilterData.MaximumRefValue = maxmimumReferenceValue;
            emitter.InputTexture = texture;

            emitter.MaxEmitCount = maxEmitCount;
            emitter.EmitterID = emitterID;
            if (useCustomEmitOffset)
            {
                emitter.Offset=customEmitOffset;
            }
            else
            {
                // Random.Next returns a non-negative int, so the automatic offset is never
                // negative.
                emitter.Offset = r.Next();
            }
            return emitter;
        }
        
    }
}
