/*
 * Filters shader reflection for vertex modifier shaders by name. A constant buffer or resource is
 * accepted unless its name is in one of two fixed lists, so ShaderInputReflector creates no
 * user-facing property for it.
 */
using SeldaVik.Core.D3DCompiler.Reflection;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Effects.Modifiers
{
    public class VertexModifierReflectionPredicate : IShaderReflectionPredicate
    {
        /// <summary>
        /// Constant buffer names rejected by TestConstantBuffer. Linq Contains matches them exactly
        /// and with case.
        /// </summary>
        private static readonly string[] ReservedBuffers = new string[]
        {
          "cbModifierCommonSettings"
         };

        /// <summary>
        /// Resource names rejected by TestResource. Read and RW forms are listed separately because
        /// a name must match exactly.
        /// </summary>
        private static readonly string[] ReservedSB  = new string[]
        {
          "GeometryCountBuffer",
          "RWVertexAccumulatorBuffer",
          "RWFaceAccumulatorBuffer",
          "RWAccumulatorBuffer",
          "VertexPositionBuffer",
          "RWVertexPositionBuffer",
          "VertexNormalBuffer",
          "RWVertexNormalBuffer",
          "IndexBuffer",
          "RWIndexBuffer",
          "VertexWeightBuffer",
          "RWVertexWeightBuffer",
          "VertexTexCoordBuffer",
          "RWVertexTexCoordBuffer",
          "VertexCenterBuffer",
          "RWVertexCenterBuffer",
          "VertexObjectIDBuffer",
          "RWVertexObjectIDBuffer",
          "VertexColorBuffer",
          "RWVertexColorBuffer",
          "FaceGenerationBuffer",
          "RWFaceGenerationBuffer",
          "FaceWeightBuffer",
          "RWFaceWeightBuffer"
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
