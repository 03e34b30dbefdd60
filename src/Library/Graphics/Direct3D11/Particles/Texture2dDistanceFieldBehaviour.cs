/*
 * Exposes a DistanceFieldTexture2d behaviour as a node. The node takes a 2D texture, a sampler and
 * a field transform, plus strength, maximum distance and gamma. Each call writes these onto the
 * one instance built in the constructor and returns it, so all callers share the latest settings.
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
    public class Texture2dDistanceFieldBehaviour : System.IDisposable
    {
        /// <summary>
        /// Owned by this wrapper and disposed in Dispose.
        /// </summary>
        private DistanceFieldTexture2d behaviour;

        public Texture2dDistanceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice) {
            behaviour = new DistanceFieldTexture2d(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.distancetexture2dforce", "DistanceField2d", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This([Default(true)] bool enabled,
             Matrix fieldTransform,
             Texture2dReadView inputTexture, SamplerState fieldSampler,
            [Default(1.0f)] float strength,
            [Default(0.1f)] float maxDist,
            [Default(1.0f)] float gamma) {
            behaviour.Enabled = enabled;
            behaviour.Transform = fieldTransform;
            behaviour.ForceField = inputTexture;
            behaviour.Sampler = fieldSampler;
            behaviour.ForceField = inputTexture;
            behaviour.Strength = strength;

            // The defaults are strength 1, gamma 1 and a maximum distance of 0.1; maxDist is
            // stored as MaxDistance.
            behaviour.Gamma = gamma;
            behaviour.MaxDistance = maxDist;
            return behaviour;
        }

        public void Dispose() {
            behaviour.Dispose();
        }
    }
}
