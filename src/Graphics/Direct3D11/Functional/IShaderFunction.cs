/*
 * Contract for a shader function. It supplies a name, a shader part, reserved and variable name
 * lists, attachment to a container together with reflection data, and per-call preparation against
 * a graphics context and binding host.
 */
using System.Collections.Generic;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public interface IShaderFunction
    {
        string Name { get; }
        IShaderPart ShaderPart { get; }
        IReadOnlyList<string> ReservedVariableNames { get; }
        void AttachContainer(ShaderFunctionContainer container, ShaderFunctionReflection reflectionData);
        void PrepareCall(Direct3D11GraphicsContext graphicsContext, ShaderBindingHost bindingHost);
        IReadOnlyList<string> Variables { get; }
    }
}
