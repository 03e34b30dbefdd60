/*
 * Exposes two 3D-texture particle behaviours as graph nodes. Each class builds one behaviour
 * object from the graphics device in its constructor, keeps it in a field for its whole life, and
 * disposes it in Dispose. Each call to This copies the current inputs onto that same object and
 * returns it, so the returned reference never changes between calls and carries whatever inputs
 * were written last. The node owns the behaviour, so anything holding the returned value must stop
 * using it once the node is disposed.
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
    public class Texture3dDistanceFieldBehaviour : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by every This call rather than allocated per
        /// evaluation.
        /// </summary>
        DistanceFieldTexture3d behaviour;

        public Texture3dDistanceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new DistanceFieldTexture3d(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.distancetexture3dforce", "DistanceField3d", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Matrix fieldTransform,
            DirectX11.Texture3dReadView inputTexture,
            SharpDX.Direct3D11.SamplerState fieldSampler,
            [Default(1.0f)] float strength,
            [Default(0.1f)] float maxDist,
            [Default(1.0f)] float gamma)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Transform = fieldTransform;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Sampler = fieldSampler;
            this.behaviour.ForceField = inputTexture;
            this.behaviour.Strength = strength;
            this.behaviour.Gamma = gamma;
            this.behaviour.MaxDistance = maxDist;
            return this.behaviour;
        }

        public void Dispose()
        {
            this.behaviour.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class Texture3dForceFieldBehaviour : IDisposable
    {
        ForceFieldTexture3d behaviour;

        public Texture3dForceFieldBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.behaviour = new ForceFieldTexture3d(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.texture3dforce", "Texture3dField", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Matrix fieldTransform,
            DirectX11.Texture3dReadView inputTexture,
            SharpDX.Direct3D11.SamplerState fieldSampler,
            [Default(new float[] { 1f, 1f, 1f })] Vector3 strength)
        {
            behaviour.Enabled = enabled;
            behaviour.Transform = fieldTransform;
            behaviour.Sampler = fieldSampler;
            behaviour.ForceField = inputTexture;
            behaviour.Strength = strength;
            return behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
    }
}
