/*
 * Maintains a cached immutable GPU buffer of random emit positions shaped as a box, a solid sphere
 * or a sphere surface, and configures one reused MultiBufferPositionEmitter on each call. The
 * buffer and its read view are regenerated only when maxElementCount or the shape type changes.
 * Otherwise the earlier positions are kept. The caller's color, velocity, location and scale views
 * are attached to the emitter unchanged. Dispose releases the emitter, the buffer and the view.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Runtime;
using SeldaVik.Core.Graphics.Geometry;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [SeldaVik.Runtime.Attributes.ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MultiShapeEmitter : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private MultiBufferPositionEmitter emitter;
        private ImmutableStructuredBuffer emitBuffer;
        private StructuredBufferReadView emitBufferReadView;
        /// <summary>
        /// Records the shape the cached buffer was generated for, so a shape change can be detected
        /// on later calls.
        /// </summary>
        private ShapeType oldShapeType;

        public MultiShapeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            emitter = new MultiBufferPositionEmitter(graphicsDevice);
        }


        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
            SeldaVik.Core.Utilities.SafeDispose(ref emitBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref emitBufferReadView);
        }

        /// <summary>
        /// Box leaves the generated random positions unchanged; Sphere and SphereSurface reshape
        /// them after generation.
        /// </summary>
        public enum ShapeType
        {
            Box,
            Sphere,
            SphereSurface
        }

        [Metadata("flt.library.graphics.direct3d11.particles.emitters.multishapeemitter", "MultiShapeEmitter", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Order(2)] Matrix emitterTransform,
            bool enabled = true,
            ShapeType shapeType = ShapeType.Box,
            int emitCount = 1024,
            int emitOffset = 0,
            StructuredBufferReadView emitLocationBuffer = null,
            StructuredBufferReadView emitScaleBuffer = null,
            StructuredBufferReadView emitColorBuffer = null,
            StructuredBufferReadView emitVelocityReadView = null,
            int maxElementCount = 65536)
        {
            if (emitBuffer != null)
            {
                // Comparing the view's ElementCount against maxElementCount and the stored shape
                // decides reuse; any mismatch frees both resources so the block below regenerates
                // them.
                if (emitBufferReadView.ElementCount != maxElementCount || oldShapeType != shapeType)
                {
                    SeldaVik.Core.Utilities.SafeDispose(ref emitBuffer);
                    SeldaVik.Core.Utilities.SafeDispose(ref emitBufferReadView);
                }
            }
            if (emitBuffer == null)
            {
                oldShapeType = shapeType;
                // Generates one random vector per element, so the buffer always holds
                // maxElementCount positions regardless of emitCount.
                Vector3[] positions = RandomGenerator.GenerateVector3(maxElementCount, 0, 1);

                if (oldShapeType == ShapeType.Sphere)
                {
                    // Unseeded, so sphere interiors differ each time the buffer is rebuilt.
                    Random r = new Random();
                    for (int i = 0; i < positions.Length; i++)
                    {
                        // Only points farther than 0.5 from the origin are replaced, by their
                        // direction scaled to 0.5 times a random factor in [0, 1). For example,
                        // (0.6, 0, 0) with factor 0.4 becomes (0.2, 0, 0), so every point ends
                        // inside radius 0.5.
                        if (positions[i].Length() > 0.5f)
                        {
                            positions[i] = Vector3.Normalize(positions[i]) * 0.5f * (float)r.NextDouble();
                        }
                    }
                }
                else if (oldShapeType == ShapeType.SphereSurface)
                {
                    for (int i = 0; i < positions.Length; i++)
                    {
                        // Normalizing puts every point on the unit sphere, radius 1, whereas the
                        // Sphere shape uses radius 0.5.
                        positions[i] = Vector3.Normalize(positions[i]);
                    }
                }
                emitBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(positions);
                emitBufferReadView = emitBuffer.AcquireReadView();
            }

            // These assignments run on every call, so inputs other than maxElementCount and the
            // shape take effect without rebuilding the position buffer.
            emitter.Enabled = enabled;
            emitter.EmitPositionBuffer = emitBufferReadView;
            emitter.EmitColorBuffer = emitColorBuffer;
            emitter.EmitOffset = emitOffset;
            emitter.EmitCount = emitCount;
            emitter.EmitterTransform = emitterTransform;
            emitter.EmitVelocityBuffer = emitVelocityReadView;
            emitter.EmitLocationBuffer = emitLocationBuffer;
            emitter.EmitScaleBuffer = emitScaleBuffer;

            return emitter;
        }
    }
}
