/*
 * Emits from a list of geometries using a single GeometryFaceEmitter. The nested InternalEmitter
 * holds the geometry and matrix spreads, and its Emit points the shared face emitter at each slice
 * in turn and runs it. This sets the per-call settings on the inner emitter, stores the spreads,
 * and returns the wrapper. The graph therefore sees one IParticleEmitter whose static counts are
 * summed across slices.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class GeometryFaceEmitterNodeSpread : System.IDisposable
    {
        private InternalEmitter emitter;
        /// <summary>
        /// Adapts one GeometryFaceEmitter to many geometries; it owns the inner emitter and
        /// disposes it along with itself.
        /// </summary>
        public class InternalEmitter : IParticleEmitter, System.IDisposable
        {
            public GeometryFaceEmitter emitter;
            public Spread<Geometry> geometry;
            public Spread<Matrix> mats;
            
            public string Name
            {
                get { return "Internal";}
            }

            public InternalEmitter(GeometryFaceEmitter emitter)
            {
                this.emitter = emitter;
            }
            
            public void Dispose()
            {
                emitter.Dispose();
            }

            /// <summary>
            /// Returns DidNotRun when disabled. Otherwise each slice sets Geometry and Transform
            /// from the same index and emits. Only Static results add to the count, and att ends up
            /// holding the attributes of the last static slice. For example, three slices returning
            /// static counts 10, 20 and 5 give Static(35, ...), and zero slices give Static(0,
            /// None).
            /// </summary>
            public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
            {
                if (emitter.Enabled)
                {
                    var att = ParticleAttribute.None;
                    uint count = 0;

                    for (int i = 0; i < geometry.SliceCount; i++)
                    {
                       
                        emitter.Geometry = geometry[i];
                        // mats is read at the same index as geometry, and the loop bound comes
                        // from geometry alone, so mats needs at least as many slices as geometry.
                        emitter.Transform = mats[i];

                        var result = emitter.Emit(graphicsContext, emitterContext);
                        if (result.ResultKind == ParticleEmitterResult.ResultType.Static)
                        {
                            count += result.staticResult.ElementCount;
                            att = result.WrittenAttributes;
                        }
                    }
                    return ParticleEmitterResult.Static(count, att);
                }
                return ParticleEmitterResult.DidNotRun();
            }


            
        }

        public GeometryFaceEmitterNodeSpread(Direct3D11GraphicsDevice graphicsDevice)
        {
            emitter = new InternalEmitter(new GeometryFaceEmitter(graphicsDevice));
        } 

        public void Dispose()
        {
            emitter.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.geometryfacespread", "GeometryFaceSpreadEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Default(true)] bool enabled, Spread<Geometry> geometry, Spread<Matrix> transform,
                                         [Default(new float[] { 1, 1, 1, 1 })] Color4 baseColor, [Default(new float[] { 1, 1, 1 })] Vector3 normalToVelocityScale,
                                        Texture2dReadView texture, int emitterID, int baryCentricOffset)
        {
            emitter.emitter.Enabled = enabled;
            // The spreads go onto the wrapper rather than the inner emitter; Emit copies one slice
            // at a time into the inner emitter.
            emitter.geometry = geometry;
            emitter.mats = transform;
            emitter.emitter.BaseColor = baseColor;
            emitter.emitter.InputTexture = texture;

            emitter.emitter.VelocityScale = normalToVelocityScale;
            emitter.emitter.EmitterID = emitterID;
            
            emitter.emitter.BarycentricOffset = baryCentricOffset;
            return emitter;
        }

    }
}
