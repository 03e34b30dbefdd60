/*
 * Describes which particle attributes a behaviour reads and which it writes, plus an AutoAttach
 * flag, as a plain value struct. Each behaviour in this document builds a new instance in its
 * BindingRequirements property, and every one of them passes true for AutoAttach.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    using System;
    using SharpDX.Direct3D11;
    using Buffer = SharpDX.Direct3D11.Buffer;

    public struct BindingRequirements
    {
        #region Constructors and Destructors

        public BindingRequirements(ParticleAttribute readResources, ParticleAttribute writeResource, bool autoAttach)
        {
            this.ReadResources = readResources;
            this.WriteResources = writeResource;
            this.AutoAttach = autoAttach;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// ReadOnly and WriteOnly set the unused side to ParticleAttribute.None. For example,
        /// ReadOnly(ParticleAttribute.Age, true) equals new BindingRequirements(Age, None, true).
        /// </summary>
        public static BindingRequirements ReadOnly(ParticleAttribute readResource, bool autoAttach)
        {
            return new BindingRequirements(readResource, ParticleAttribute.None, autoAttach);
        }

        public static BindingRequirements WriteOnly(ParticleAttribute writeResource, bool autoAttach)
        {
            return new BindingRequirements(ParticleAttribute.None, writeResource, autoAttach);
        }

        #endregion

        #region Fields

        /// <summary>
        /// The struct stores this flag exactly as passed. It never acts on the flag and never
        /// checks the attribute combination; that is left to whoever consumes the requirements.
        /// </summary>
        public bool AutoAttach;

        public ParticleAttribute ReadResources;

        public ParticleAttribute WriteResources;

        #endregion
    }
}
