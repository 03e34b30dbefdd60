/*
 * Exposes a Flock particle behaviour as a node. Each call writes the enabled flag and the target
 * buffer onto one Flock made for the device, and attaches a newly built parameter block. It then
 * returns that same instance. Disposal goes through SafeDispose, which takes the field by
 * reference.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FlockForceBehaviour : System.IDisposable
    {
        private Flock behaviour;

        public FlockForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new Flock(graphicsDevice);
        }

        public void Dispose() {
            Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.floack", "Flock", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(1.0f)] float cohesionStrength,
            [Default(1.0f)] float alignmentStrength,
            [Default(1.0f)] float separationStrength,
            [Default(1.0f)] float cohesionDistance,
            [Default(1.0f)] float alignmentDistance,
            [Default(1.0f)] float separationDistance,
            bool useTarget, StructuredBufferReadView targetBuffer,
            [Default(1.0f)] float targetWeight) {
            behaviour.Enabled = enabled;

            behaviour.targetBuffer = targetBuffer;
            // A new data block is built on every call, so no value from an earlier call survives
            // in it. targetBufferCount is 0 without a buffer. useTargetBuffer holds only when a
            // buffer is given and useTarget is set. For example, a null buffer with useTarget true
            // gives count 0 and leaves the target off.
            behaviour.bufferData = new Flock.data() {
                CohesionStrength = cohesionStrength,
                AlignStrength = alignmentStrength,
                SeparationStrength = separationStrength,

                CohesionDistance = cohesionDistance,
                AlignmentDistance = alignmentDistance,
                SeparationDistance = separationDistance,

                targetBufferCount = targetBuffer == null ? 0u : (uint)targetBuffer.ElementCount,
                useTargetBuffer = targetBuffer != null && useTarget,
                targetWeight = targetWeight,
            };
            return behaviour;
        }
    }
}
