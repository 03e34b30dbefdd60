/*
 * Wraps nine update-stage particle behaviours as graph nodes: bounds, colour by age, colour by
 * velocity, colour by force, density colour, kinematic transform, origin morph, size by age and
 * velocity damping. Each node creates its behaviour once from the graphics device and copies the
 * current inputs onto it in This. It returns the same instance on every call, so a consumer keeps
 * one reference whose settings follow the latest evaluation. All of them release the behaviour
 * through Utilities.SafeDispose with the field passed by reference, and the node stays the owner
 * of that object until then.
 */
using System;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using DirectX11 = SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    [ComVisible(false)]
    public class BoundsBehaviour : IDisposable
    {
        /// <summary>
        /// Single behaviour instance held for the node's lifetime; every value This returns is this
        /// object.
        /// </summary>
        Bounds behaviour;

        public BoundsBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new Bounds(graphicsDevice);
        }

        public void Dispose()
        {
            // The shared helper receives the field by reference, so it works on the field itself
            // rather than on a copy of the reference.
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.bounds", "Bounds", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(Bounds.BoundsMode.Wrap)] Bounds.BoundsMode mode,
            [Default(new float[] { -10f, -10f, -10f })] Vector3 minimumBounds,
            [Default(new float[] { 10f, 10f, 10f })] Vector3 maximumBounds)
        {
            behaviour.Enabled = enabled;
            behaviour.Mode = mode;
            behaviour.MinimumBounds = minimumBounds;
            behaviour.MaximumBounds = maximumBounds;
            return behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ColorByAgeBehaviour : IDisposable
    {
        ColorByAge behaviour;

        public ColorByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ColorByAge(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.colorbyage", "ColorByAge", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.Texture1dReadView curveTexture,
            SharpDX.Direct3D11.SamplerState CurveSampler,
            ColorByAgeShaders.ColorWriteMode colorWriteMode,
            float speed = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ColorByVelocityBehaviour : IDisposable
    {
        ColorByVelocity behaviour;

        public ColorByVelocityBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ColorByVelocity(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.colorbyvelocity", "ColorByVelocity", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.Texture1dReadView curveTexture,
            SharpDX.Direct3D11.SamplerState CurveSampler,
            ColorByVelocityShaders.ColorWriteMode colorWriteMode,
            float factor = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Factor = factor;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ColorByForceBehaviour : IDisposable
    {
        ColorByForce behaviour;

        public ColorByForceBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ColorByForce(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.colorbyforce", "ColorByForce", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.Texture1dReadView curveTexture,
            SharpDX.Direct3D11.SamplerState CurveSampler,
            ColorByForceShaders.ColorWriteMode colorWriteMode,
            float factor = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Factor = factor;
            this.behaviour.ColorWriteMode = colorWriteMode;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class ColorDensityBehaviour : IDisposable
    {
        ColorDensity behaviour;

        public ColorDensityBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new ColorDensity(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.colordensity", "ColorDensity", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.Texture3dReadView densityTexture,
            SharpDX.Direct3D11.SamplerState sampler,
            Matrix volumeTransform,
            float densityFactor = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.DensityTexture = densityTexture;
            this.behaviour.VolumeTransform = volumeTransform;
            this.behaviour.DensityFactor = densityFactor;
            this.behaviour.Sampler = sampler;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class KinematicTransformBehaviour : IDisposable
    {
        /// <summary>
        /// Created once from the device; This never replaces it and only changes its properties.
        /// </summary>
        KinematicTransform behaviour;

        public KinematicTransformBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new KinematicTransform(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.kinematic", "Kinematic", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            Matrix offsetMatrix,
            float velocityScale = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.OffsetMatrix = offsetMatrix;
            this.behaviour.VelocityScale = velocityScale;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class MorphOriginBehaviour : IDisposable
    {
        MorphOrigin behaviour;

        public MorphOriginBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new MorphOrigin(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.morphorigin", "MorphOrigin", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            float amount)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Amount = amount;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class SizeByAgeBehaviour : IDisposable
    {
        SizeByAge behaviour;

        public SizeByAgeBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new SizeByAge(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.sizebyage", "SizeByAge", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            DirectX11.Texture1dReadView curveTexture,
            SharpDX.Direct3D11.SamplerState CurveSampler,
            float speed = 1.0f, float multiplier = 1.0f)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.Speed = speed;
            this.behaviour.Multiplier = multiplier;
            this.behaviour.CurveTexture = curveTexture;
            this.behaviour.CurveSampler = CurveSampler;
            return this.behaviour;
        }
    }

    [ServiceImporter]
    [ComVisible(false)]
    public class VelocityDampBehaviour : IDisposable
    {
        DampVelocity behaviour;

        public VelocityDampBehaviour(Direct3D11GraphicsDevice graphicsDevice)
        {
            behaviour = new DampVelocity(graphicsDevice);
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref behaviour);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.behaviours.dampvelocity", "DampVelocity", "Particles.Behaviours", SubCategory = "Direct3D11", Author = "daldetro", Help = "", HeaderKey = "particles")]
        [Operator(false)]
        public IParticleBehaviour This(
            [Default(true)] bool enabled,
            [Default(DampVelocity.Mode.Damp)] DampVelocity.Mode mode,
            [Default(1.0f)] float dampValue,
            [Default(new float[] { 100f, 100f, 100f })] Vector3 maxVelocity)
        {
            this.behaviour.Enabled = enabled;
            this.behaviour.BehaviourMode = mode;
            this.behaviour.DampAmount = dampValue;
            this.behaviour.MaxVelocity = maxVelocity;
            return this.behaviour;
        }
    }
}
