/*
 * Records particle positions frame by frame into one GPU buffer of Vector3 values and plays them
 * back by index. For each early frame of the system, the emitted positions are copied to the next
 * free region and a read view over that region is kept. The call then returns the view that
 * frameIndex selects. The buffer, the write offset and the views persist between calls and are
 * cleared on reset or when the system restarts at frame zero.
 */
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ParticleRecorder : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private WriteableStructuredBuffer structuredBuffer;
        /// <summary>
        /// Next free element in structuredBuffer; it advances by each recorded frame's emit count.
        /// </summary>
        private int currentOffset;
        private int bufferElementCount;
        private List<StructuredBufferReadView> readViews = new List<StructuredBufferReadView>();

        public ParticleRecorder(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
        }

        public void Dispose() {
            Utilities.SafeDispose(ref structuredBuffer);
            Utilities.SafeDisposeAll(readViews);
            readViews.Clear();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.record", "Record", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(ParticleReader particleSystem, out int recordedCount, int frameIndex, [BoolBehaviour(BoolBehaviour.Bang)] bool reset, int frameCount = 128, int maxBufferElementCount = 512000) {
            if (particleSystem == null) {
                recordedCount = 0;
                return null;
            }

            if (reset) {
                Utilities.SafeDispose(ref structuredBuffer);
                Utilities.SafeDisposeAll(readViews);
                readViews.Clear();
                currentOffset = 0;
            }

            // The buffer is only created when absent, so a changed maxBufferElementCount takes
            // effect only after a reset.
            if (structuredBuffer == null) {
                structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer<Vector3>(maxBufferElementCount);
                bufferElementCount = maxBufferElementCount;
            }

            // Frame zero marks a new run of the system, so earlier recordings are dropped while
            // the buffer itself is kept.
            if (particleSystem.FrameIndex == 0) {
                Utilities.SafeDisposeAll(readViews);
                readViews.Clear();
                currentOffset = 0;
            }

            if (particleSystem.FrameIndex < frameCount) {
                var emitCount = (int)particleSystem.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;
                // A frame that would not fit is skipped. With 512000 elements, offset 511000 and
                // 1000 emitted, 512000 is not less than 512000, so nothing is recorded.
                if (currentOffset + emitCount < bufferElementCount) {
                    // Offsets and sizes are in bytes at 12 per element, the size of three floats.
                    // The copy starts at byte 0 of the position buffer.
                    graphicsDevice.GraphicsContext.CopyBufferRegion(particleSystem.GetReadView(ParticleAttribute.Position).ParentBuffer, 0, structuredBuffer, 12 * currentOffset, 12 * emitCount);
                    var readView = structuredBuffer.AcquireReadView(currentOffset, emitCount);
                    currentOffset = currentOffset + emitCount;
                    readViews.Add(readView);
                }
            }

            // frameIndex is clamped into the recorded range, so a request past either end returns
            // the first or last frame.
            var index = MathUtil.Clamp(frameIndex, 0, readViews.Count - 1);
            recordedCount = readViews.Count;
            if (readViews.Count > 0) {
                return readViews[index];
            }
            return null;
        }
    }
}
