/*
 * Exposes a single ConstantForce as a graph operator: the constructor builds it with the graphics
 * device, This writes the enabled flag and force vector onto it and returns it, and Dispose
 * releases it.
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
    /// Graph wrapper around a single ConstantForce whose settings are updated in place on each
    /// evaluation.
    /// </summary>
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConstantForceBehaviour : System.IDisposable
    {
        private ConstantForce behaviour;

        public ConstantForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new ConstantForce(graphicsDevice);
        }

        public void Dispose() {
            Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.constantforce", "ConstantForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled, [Default(new float[] { 0.0f, -0.098f, 0.0f })] Vector3 force) {
            behaviour.Enabled = enabled;
            // Each evaluation overwrites the previous force, so consumers holding the returned
            // instance see whichever value the latest This call wrote.
            behaviour.PositionForce = force;
            return behaviour;
        }
    }
}
