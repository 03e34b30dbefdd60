/*
 * Filters shader reflection for particle shaders. Constant buffers and resources are accepted
 * unless their exact name appears in the reserved lists, so ShaderInputReflector exposes no
 * property for the particle buffers named there.
 */
using System;
using System.Linq;
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects
{
    public class ParticleReflectionPredicate : IShaderReflectionPredicate
    {
        private static readonly string[] ReservedBuffers = new string[]
        {
          "cbEmitData"
        };

        /// <summary>
        /// Resource names rejected by TestResource. A name not listed here, or one that differs
        /// only in case, passes.
        /// </summary>
        private static readonly string[] ReservedSB  = new string[]
        {
            "PositionBuffer",
            "VelocityBuffer",
            "CollisionBuffer",
            "SelectionCountBuffer",
            "SelectionIDBuffer",
            "WeightBuffer",
            "ForceBuffer",
            "ColorBuffer",
            "AgeBuffer",
            "SizeBuffer",
            "NormalsBuffer",
            "TexCoordsBuffer",
            "EmitterIDBuffer",
            "CollisionDataBuffer",
            "MassBuffer",
            "InitialPositionBuffer",
            "TargetPositionBuffer",
            "CustomBuffer"
        };

        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer)
        {
            return !ReservedBuffers.Contains(constantBuffer.Name);
        }

        public bool TestResource(ShaderResource resource)
        {
            return !ReservedSB.Contains(resource.Name);
        }
    }
}
