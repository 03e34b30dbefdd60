/*
 * Emits particles from a box, a solid sphere or a sphere surface. It fills an immutable structured
 * buffer with generated positions and feeds that buffer to a BufferPositionEmitter. The buffer is
 * built on the first call to This and rebuilt only when the requested element count or shape
 * changes; otherwise the same positions are reused across calls. Dispose releases the emitter, the
 * buffer and its read view.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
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
    public class ShapeEmitter : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private BufferPositionEmitter emitter; 
        private ImmutableStructuredBuffer emitBuffer;
        private StructuredBufferReadView emitBufferReadView;
        /// <summary>
        /// The shape the current buffer was generated for, compared on each call to decide whether
        /// to rebuild.
        /// </summary>
        private ShapeType oldShapeType;

        public enum ShapeType
        {
            Box,
            Sphere,
            SphereSurface
        }

        public ShapeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            emitter = new BufferPositionEmitter(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref emitter);
            SeldaVik.Core.Utilities.SafeDispose(ref emitBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref emitBufferReadView);
        }
        
        [Metadata("flt.library.graphics.direct3d11.particles.emitters.shapeemitter", "ShapeEmitter", "Particles", SubCategory = "Direct3D11", Author = "devauthor", Help = "", HeaderKey = "particleemitter")]
        [Operator(false)]
        public IParticleEmitter This([Order(2)] Matrix emitterTransform, bool enabled = true, ShapeType shapeType=ShapeType.Box, int emitCount = 1024, int emitOffset=0 ,
                                StructuredBufferReadView emitColorBuffer=null, int maxElementCount=65536)
        {
            if (emitBuffer != null)
            {
                // A changed maxElementCount or shape discards the buffer and view, so the block
                // below regenerates them.
                if (emitBufferReadView.ElementCount != maxElementCount || oldShapeType != shapeType)
                {
                    SeldaVik.Core.Utilities.SafeDispose(ref emitBuffer);
                    SeldaVik.Core.Utilities.SafeDispose(ref emitBufferReadView);
                }
            }
            
            if (emitBuffer == null)
            {
                oldShapeType = shapeType;
                var l = RandomGenerator.GenerateVector3(maxElementCount, 0, 1);
                // For Sphere, any vector longer than 0.5 is replaced by its direction scaled by
                // 0.5 times a random factor from [0, 1), while shorter vectors are kept, so every
                // vector ends up no longer than 0.5. For example, length 0.8 with factor 0.4
                // becomes length 0.2.
                if (oldShapeType == ShapeType.Sphere)
                {
                    Random r = new Random();
                    for (int i = 0; i < l.Length; i++)
                    {
                        if (l[i].Length() > 0.5f)
                        {
                            l[i] = Vector3.Normalize(l[i])*0.5f*(float)r.NextDouble();
                        }
                    }
                }
                else if (oldShapeType == ShapeType.SphereSurface)
                {
                    // For SphereSurface, each vector is normalized to unit length; Box keeps the
                    // generated values.
                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] = Vector3.Normalize(l[i]);
                    }
                }
                emitBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(l);
                emitBufferReadView = emitBuffer.AcquireReadView();
            }
            // emitCount and emitOffset pass straight to the emitter without being checked against
            // maxElementCount.
            emitter.Enabled = enabled;
            emitter.EmitPositionBuffer = emitBufferReadView;
            emitter.EmitColorBuffer = emitColorBuffer;
            emitter.EmitOffset = emitOffset;
            emitter.EmitCount =emitCount;
            emitter.EmitterTransform = emitterTransform;
            return emitter;
        }
        
    }
}
