/*
 * A node that can have a shader function attached to it.
 */
using SeldaVik.Graphics.Direct3D11.Functional;

namespace SeldaVik.Nodes.Direct3D11
{
    public interface IShaderFunctionNode
    {
        void AttachFunction(IShaderFunction function);
    }
}
