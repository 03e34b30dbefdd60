/*
 * Renders a particle system's positions into a 3D texture through a PointToVolume renderer and
 * returns the renderer's distance field view. The renderer is created lazily and rebuilt only when
 * the requested width, height or depth changes. Repeated calls at one size therefore reuse its GPU
 * resources.
 */
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ParticleToVolume : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private PointToVolume renderer;

        public ParticleToVolume(Direct3D11GraphicsDevice graphicsDevice) {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.tovolume", "AsVolume", "Particles", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Texture3dReadView This(ParticleReader particleSystem, Matrix renderMatrix, bool blur = true, float power = 1.0f, int width = 64, int height = 64, int depth = 64) {
            if (particleSystem == null) {
                return null;
            }

            var size = new Int3(width, height, depth);
            // For example, going from 64x64x64 to 128x64x64 disposes the old renderer before a new
            // one is made at the new size.
            if (renderer != null && renderer.volumeSize != size) {
                renderer.Dispose();
                renderer = null;
            }
            if (renderer == null) {
                renderer = new PointToVolume(graphicsDevice, size);
            }

            var posBuffer = particleSystem.GetReadView(ParticleAttribute.Position);
            // The position buffer, renderMatrix, power and blur go straight to the renderer, with
            // the point count taken from the count handler's DrawPoints.
            renderer.Apply(graphicsDevice.GraphicsContext, posBuffer, renderMatrix, power, blur, particleSystem.CountHandler.DrawPoints);
            return renderer.DistanceFieldView;
        }

        public void Dispose() {
            SeldaVik.Core.Utilities.SafeDispose(ref renderer);
        }
    }
}
