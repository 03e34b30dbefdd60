/*
 * Wraps six force-related particle behaviours as graph nodes: age, custom buffer, emitter id,
 * mass, noise multiplier and reset. Every class follows one lifecycle. The constructor builds the
 * behaviour from the graphics device, This writes the inputs onto that single instance and returns
 * it, and Dispose releases it. Because the same object comes back from every call, a consumer
 * keeps one reference whose settings change whenever This runs again. Three classes dispose
 * through the shared Utilities.SafeDispose helper with the field passed by reference, and the
 * other three call Dispose directly.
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
    public class ForceByAgeBehaviour : IDisposable
    {
        /// <summary>
        /// Owned for the node's whole life and handed to the dispose helper by reference when the
        /// node is disposed.
        /// </summary>
        ForceByAge behaviour;

        public ForceByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ForceByAge(graphicsDevice);
        }

        public void Dispose()
        {
            // Passing the field by ref lets the helper act on the field itself rather than on a
            // copy of the reference.
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.forcebyage", "ForceByAge", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            float speed = 1.0f,
            float gamma = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.Gamma = gamma;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ForceByCustomBehaviour : IDisposable
    {
        ForceByCustomBuffer behaviour;

        public ForceByCustomBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ForceByCustomBuffer(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.foprcebycustombuffer", "ForceByCustomBuffer", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.StructuredBufferReadView customForceFactor)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.CustomForceFactorBuffer = customForceFactor;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ForceByEmitterIdBehaviour : IDisposable
    {
        ForceByEmitterId behaviour;

        public ForceByEmitterIdBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ForceByEmitterId(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.foprcebyemitterid", "ForceByEmitterId", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.StructuredBufferReadView customForceFactor)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.CustomForceFactorBuffer = customForceFactor;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ForceByMassBehaviour : IDisposable
    {
        ForceByMass behaviour;

        public ForceByMassBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ForceByMass(graphicsDevice);
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.forcebymass", "ForceByMass", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled)
        {
            this.behaviour.Enabled = enabled;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class NoiseForceMultiplierBehaviour : IDisposable
    {
        NoiseForceMultiplier behaviour;

        public NoiseForceMultiplierBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new NoiseForceMultiplier(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.noiseforcemultiplier", "NoiseForceMultiplier", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(new float[] { 1f, 1f, 1f })] Vector3 frequency,
            Vector3 offset,
            [Default(new float[] { 0.1f, 0.1f, 0.1f })] Vector3 force)
        {
            behaviour.Enabled = enabled;
            behaviour.Frequency = frequency;
            behaviour.Offset = offset;
            behaviour.Strength = force;
            return behaviour;
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ResetForceBehaviour : IDisposable
    {
        ResetForce behaviour;

        public ResetForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ResetForce(graphicsDevice);
        }

        public void Dispose()
        {
            behaviour.Dispose();
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.resetforce", "ResetForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled)
        {
            this.behaviour.Enabled = enabled;
            return this.behaviour;
        }
    }
}
