/*
 * Exposes a ForceFieldTexture2d behaviour as a node driven by a 2D texture, a sampler and a field
 * transform. Each call copies the inputs onto one instance made for the device and returns it, so
 * its state is that of the latest call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Texture2dForceFieldBehaviour : System.IDisposable
    {
        /// <summary>
        /// Created once in the constructor, shared by every call and released in Dispose.
        /// </summary>
        private ForceFieldTexture2d behaviour;

        public Texture2dForceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new ForceFieldTexture2d(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.texture2dforce", "Texture2dField", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled,
            Matrix fieldTransform,
            Texture2dReadView inputTexture, SamplerState fieldSampler,
            [Default(new float[] { 1f, 1f })] Vector2 strength) {
            behaviour.Enabled = enabled;
            behaviour.Transform = fieldTransform;
            behaviour.ForceField = inputTexture;
            behaviour.Sampler = fieldSampler;
            behaviour.ForceField = inputTexture;
            // Strength is a Vector2 with two components, defaulting to (1, 1).
            behaviour.Strength = strength;
            return behaviour;
        }

        public void Dispose() {
            behaviour.Dispose();
        }
    }
}
