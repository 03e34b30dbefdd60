/*
 * Exposes a single BrownianForce as a graph operator: the constructor builds it with the graphics
 * device, each call to This copies the enabled flag and the per-axis strength onto it and hands it
 * back, and Dispose releases it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Graph wrapper that owns one BrownianForce and returns that same instance every evaluation
    /// with updated inputs.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BrownianForceBehaviour : System.IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused for the object's lifetime; This dereferences
        /// it without a check, so This must not run after Dispose.
        /// </summary>
        private BrownianForce behaviour;

        public BrownianForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new BrownianForce(graphicsDevice);
        }

        public void Dispose() {
            Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.brownianforce", "BrownianForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled, [Default(new float[] { 0.1f, 0.1f, 0.1f })] Vector3 strength) {
            behaviour.Enabled = enabled;
            behaviour.Strength = strength;
            return behaviour;
        }
    }
}
