/*
 * Wraps two jitter behaviours, one for position and one for size, as graph nodes listed under the
 * initializer category. Each node builds its behaviour once from the graphics device and
 * overwrites its settings on every This call. It returns that same instance each time and disposes
 * it when the node is disposed.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using DirectX11 = SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class PositionJitterBehaviour : IDisposable
    {
        PositionJitter behaviour;

        public PositionJitterBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new PositionJitter(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.positionjitter", "JitterPosition", "Particles.Initializers", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(new float[] { 1f, 1f, 1f })] Vector3 amount,
            int seed)
        {
            behaviour.Enabled = enabled;
            behaviour.Amount = amount;
            behaviour.Seed = seed;
            return behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class SizeJitterBehaviour : IDisposable
    {
        SizeJitter behaviour;

        public SizeJitterBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SizeJitter(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.sizejitter", "JitterSize", "Particles.Initializers", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.StructuredBufferReadView customSizeView,
            [Default(1f)] float amount,
            int seed)
        {
            behaviour.Enabled = enabled;
            behaviour.Amount = amount;
            behaviour.Seed = seed;
            behaviour.CustomBufferView = customSizeView;
            return behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
    }
}
