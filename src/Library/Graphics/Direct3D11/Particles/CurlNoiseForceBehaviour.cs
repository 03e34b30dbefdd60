/*
 * Wraps one NoiseForce particle behaviour made for the graphics device and exposes it as a node.
 * Each call copies the node's inputs onto that object and returns it, so every consumer shares one
 * instance whose settings are those of the latest call.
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
    public class CurlNoiseForceBehaviour : System.IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused, because each call to This only overwrites
        /// its settings.
        /// </summary>
        private NoiseForce behaviour;

        public CurlNoiseForceBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new NoiseForce(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.curlnoiseforce", "CurlNoiseForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled, [Default(new float[] { 1f, 1f, 1f })] Vector3 frequency, Vector3 offset, [Default(new float[] { 0.1f, 0.1f, 0.1f })] Vector3 force, float epsilon = 1e-3f) {
            behaviour.Enabled = enabled;
            behaviour.Frequency = frequency;
            behaviour.Offset = offset;
            // The input named force is stored as the behaviour's Strength, with a default of 0.1
            // on each axis.
            behaviour.Strength = force;
            behaviour.Epsilon = epsilon;
            return behaviour;
        }

        public void Dispose() {
            behaviour.Dispose();
        }
    }
}
