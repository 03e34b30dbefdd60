/*
 * Bundles what reflection reports about one shader function: its name, constant buffers,
 * resources, parameters and return value. SignatureEquals compares two bundles by return value and
 * parameter list only, so two functions with different names, buffers or resources can still have
 * equal signatures.
 */
using SharpDX.D3DCompiler;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [ComVisible(false)]
    public class ShaderFunctionReflection
    {
        public readonly string Name;
        public readonly IReadOnlyList<ShaderConstantBuffer> ConstantBuffers;
        public readonly IReadOnlyList<ShaderResource> ShaderResources;
        public readonly IReadOnlyList<ShaderFunctionParameter> Parameters;
        public readonly FunctionReturnParameter ReturnParameter;

        public ShaderFunctionReflection(string name, IReadOnlyList<ShaderConstantBuffer> constantBuffers, IReadOnlyList<ShaderResource> shaderResources, IReadOnlyList<ShaderFunctionParameter> parameters, FunctionReturnParameter returnParameter )
        {
            this.Name = name;
            this.ConstantBuffers = constantBuffers;
            this.ShaderResources = shaderResources;
            this.Parameters = parameters;
            this.ReturnParameter = returnParameter;
        }

        public bool SignatureEquals(ShaderFunctionReflection other)
        {
            // A return value on one side only makes the signatures differ; two null return values
            // count as equal and fall through to the parameter check.
            if(ReturnParameter != null && other.ReturnParameter == null)
            {
                return false;
            }
            
            if( ReturnParameter == null && other.ReturnParameter != null)
            {
                return false;
            }

            if(ReturnParameter != null && other.ReturnParameter != null)
            {
                // Return values compare by kind and semantic, as they carry nothing else.
                if (ReturnParameter.Kind != other.ReturnParameter.Kind || ReturnParameter.Semantic != other.ReturnParameter.Semantic)
                {
                    return false;
                }
            }


            if (Parameters.Count != other.Parameters.Count)
            {
                return false;
            }

            // Parameters are compared pairwise by index, so the same parameters listed in another
            // order count as different.
            for( int i = 0; i < Parameters.Count; ++i)
            {
                if(!Parameters[i].IsEqual(other.Parameters[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
