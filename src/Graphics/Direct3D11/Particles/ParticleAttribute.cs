using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Each member is a distinct bit, so a combined value can describe a set of attributes. Keep
    /// every new member a new power of two.
    /// </summary>
    [Flags()]
    public enum ParticleAttribute
    {
        /// <summary>
        /// The empty set. HasFlag(None) is always true, so test against None with equality instead.
        /// </summary>
        None = 0,
        Position = 1 << 0,
        Velocity = 1 << 1,
        Force = 1 << 2,
        Color = 1 << 3,
        Age = 1 << 4,
        Size = 1 << 5,

        //normals possibly used by ocean queue shader
        Normals = 1 << 6,

        TexCoords = 1 << 7,
        EmitterID = 1 << 8,
        // Collision data can be used to store e.g. the index of a collision plane that acted on a particle
        CollisionData = 1 << 9,
        /// <summary>
        /// Bit 10 continues the same sequence as the entries above it.
        /// </summary>
        Mass = 1<<10,
        InitialPosition = 1 << 11,
        TargetPosition = 1 << 12,
        /// <summary>
        /// Single general-purpose slot. A different custom attribute needs its own new bit, not a
        /// reuse of this one.
        /// </summary>
        Custom = 1 << 13,

        /// <summary>
        /// Bits 14 to 22 are grouped under the Flex_ prefix. The backing type is a 32-bit int, so
        /// bits 23 to 30 remain free before the sign bit.
        /// </summary>
        Flex_Density = 1 << 14,
        Flex_Smooth_Position = 1 << 15,
        Flex_Aniso1 = 1 << 16,
        Flex_Aniso2 = 1 << 17,
        Flex_Aniso3 = 1 << 18,
        Flex_Neighbour = 1 << 19,
        Flex_Neighbour_Count = 1 << 20,
        Flex_Neighbour_Api_To_Int = 1 << 21,
        Flex_Neighbour_Int_To_Api = 1 << 22,
    }


    /// <summary>
    /// Declared order runs from initialization through forces to before and after integration.
    /// </summary>
    public enum ParticleBehaviourKind
    {
        PostEmitInitializer = 0,
        ForceField = 1,
        PreIntegrate = 2,
        PostIntegrate = 3
    }

    /// <summary>
    /// None means no spatial acceleration structure is built.
    /// </summary>
    public enum SpatialStructureKind
    {
        None = 0,
        LinkedList = 1,
        HistoPyramid = 2
    }
}
