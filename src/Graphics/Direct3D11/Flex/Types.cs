/*
 * Value types for setting up the simulation: a cloth constraint that picks its stiffness by kind,
 * a scene size and options description, an empty disposable scene placeholder, and a phase builder
 * that packs group, flags and shape channels into one integer.
 */
using SharpDX;
using System;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public struct ClothConstraint
    {
        public ClothConstraintKind Kind;
        public int Index0;
        public int Index1;

        /// <summary>
        /// Stretch and Bend return their own value; every other kind falls through to shear.
        /// </summary>
        public float GetStiffness(float stretch, float bend, float shear)
        {
            if (this.Kind == ClothConstraintKind.Stretch)
                return stretch;
            else if (this.Kind == ClothConstraintKind.Bend)
                return bend;
            else
                return shear;
        }
    }

    public sealed class FlexD3dScene : IDisposable
    {
        public FlexD3dScene()
        {
        }

        public void Dispose()
        {
        }
    }

    public struct FlexSceneDescription
    {
        public int MaxParticles;
        public int MaxNeighborPerParticles;
        public int MaxContactPerParticles;

        public int MaxSprings;
        public int MaxTriangles;

        public int MaxCollisionObjects;
        public bool InitAllAsActive;

        public ParticleInteractionOptions DefaultInteractionOptions;

        public FlexOptionalAttributes Attributes;

        /// <summary>
        /// Enum.HasFlag is true only when all bits of attribute are set in Attributes, and always
        /// true for a zero value.
        /// </summary>
        public bool HasOptionalAttribute( FlexOptionalAttributes attribute )
        {
            return Attributes.HasFlag( attribute );
        }

    }

    public struct ParticlePhaseInfo
    {
        public ParticleInteractionOptions InterationOptions;
        public int GroupIndex;

        /// <summary>
        /// Bit layout: group in bits 0–19, particle flags in bits 20–23, shape channels in bits
        /// 24–30; each argument is masked, so out-of-range bits are dropped. For example, group 3
        /// with no flags and no channels gives 3.
        /// </summary>
        private int NvFlexMakePhaseWithChannels(int group, int particleFlags, int shapeChannels)
        {
            return ((group) & 0xfffff) | ((particleFlags) & (0xf << 20)) | ((shapeChannels) & (((0x1 << 7) - 1) << 24));
        }

        /// <summary>
        /// Translates the interaction options into phase flag bits, then packs them with the group
        /// index.
        /// </summary>
        public int GetPhase()
        {
            int particleFlags = 0;

            // Plain assignment is enough here, since this is the first flag to be set.
            if ( InterationOptions.HasFlag( ParticleInteractionOptions.SelfCollide ) )
                particleFlags = (int)FlexPhase.SelfCollide;
            if ( InterationOptions.HasFlag( ParticleInteractionOptions.SelfCollideFilter ) )
                particleFlags |= (int)FlexPhase.SelfCollideFilter;
            if ( InterationOptions.HasFlag( ParticleInteractionOptions.Fluid ) )
                particleFlags |= (int)FlexPhase.Fluid;

            // The channel argument is already the full 7-bit mask, so every shape channel bit is
            // set in the returned phase.
            return NvFlexMakePhaseWithChannels( GroupIndex, particleFlags, ((0x1 << 7) - 1) << 24 );
        }
    }
}
