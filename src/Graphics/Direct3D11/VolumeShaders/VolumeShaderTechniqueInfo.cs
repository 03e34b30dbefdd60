/*
 * Wraps an effect technique as an array of VolumeShaderPassInfo, one per pass in the technique's
 * own order, built once in the constructor.
 */
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    public sealed class VolumeShaderTechniqueInfo
    {
        VolumeShaderPassInfo[] passes;

        public VolumeShaderTechniqueInfo(EffectTechnique technique)
        {
            this.passes = new VolumeShaderPassInfo[technique.PassCount];
            for (int i = 0; i < technique.PassCount; i++)
            {
                this.passes[i] = new VolumeShaderPassInfo(technique.GetPassByIndex(i));
            }
        }

        public VolumeShaderPassInfo[] Passes
        {
            // Returns the internal array itself, so any change to an element is seen by every
            // holder.
            get {
                return this.passes;   
            }
        }
    }
}
