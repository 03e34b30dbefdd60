/*
 * Holds one ForceOrigin behaviour for the device. Each call sets its enabled flag and amount and
 * returns that same instance, so every consumer of the node shares one object that reflects the
 * latest call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ForceOriginBehaviour : System.IDisposable
    {
        /// <summary>
        /// Owned by this wrapper and released in Dispose.
        /// </summary>
        private ForceOrigin behaviour;

        public ForceOriginBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new ForceOrigin(graphicsDevice);
        }

        public void Dispose() {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.forceorigin", "ForceOrigin", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled, float amount) {
            behaviour.Enabled = enabled;
            behaviour.Amount = amount;
            return behaviour;
        }
    }
}
