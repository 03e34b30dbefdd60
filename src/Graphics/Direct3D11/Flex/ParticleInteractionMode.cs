/*
 * Declares an exclusive interaction mode and a flag set. In the flag set, Fluid equals 3, the
 * SelfCollide and SelfCollideFilter bits combined.
 */
using System;
namespace SeldaVik.Graphics.Direct3D11.Flex
{

    public enum ParticleInteractionMode
    {
        None = 0,
        Solid = 1,
        Fluid = 2,
    }

    [Flags]
    public enum ParticleInteractionOptions
    {
        None = 0,
        SelfCollide = 1,
        SelfCollideFilter = 2,
        Fluid = 3
    }

    
}
