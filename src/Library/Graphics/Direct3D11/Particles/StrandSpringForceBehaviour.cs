/*
 * Wraps one StrandSpringForce behaviour for node use. Each call copies the inputs onto it, some as
 * direct properties and the spring parameters into its bufferData block. It then returns the same
 * instance, so all users see the latest settings.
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
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StrandSpringForceBehaviour : System.IDisposable
    {
        /// <summary>
        /// Created in the constructor and released through SafeDispose, which takes the field by
        /// reference.
        /// </summary>
        private StrandSpringForce behaviour;

        public StrandSpringForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new StrandSpringForce(graphicsDevice);
        }

        public void Dispose() {
            Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.strandspringforce", "Springs", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(1.0f)] bool enabled,
            [Default(1.0f)] Vector3 strength,
            int strandCount = 128,
            SpringShaders.Resolutions resolution = SpringShaders.Resolutions.Four,
            bool useInitialAsRestLength = false,

            float restLength = 1.0f,
            float stiffness = 1.0f,
            float damping = 0.5f) {

            behaviour.Enabled = enabled;
            behaviour.Resolution = resolution;
            // Resolution and strand count are set as properties, separate from the spring values
            // in bufferData. The defaults are 128 strands at resolution Four.
            behaviour.StrandCount = strandCount;

            behaviour.useInitialAsRestLength = useInitialAsRestLength;

            // The spring parameters are written into bufferData field by field, so it is updated
            // in place rather than replaced. The defaults are rest length 1, stiffness 1 and
            // damping 0.5.
            behaviour.bufferData.Strength = strength;
            behaviour.bufferData.Damping = damping;
            behaviour.bufferData.RestLength = restLength;
            behaviour.bufferData.Stiffness = stiffness;
            return behaviour;
        }
    }
}
