/*
 * Declares a graph node type for compute shader scripts. The attributes register its name,
 * category, HLSL script template and effect bytecode type. All of its behavior comes from
 * ComputeBinaryNode, and the constructor only passes the device to it.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;


using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.API;
using SeldaVik.Graph;
using SeldaVik.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "ComputeShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.renderlayercomputeshader",
        Header = "CodeFile")]
    [Script("HLSL", "ComputeShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class LayerShaderComputeScriptNode : ComputeBinaryNode
    {
        public LayerShaderComputeScriptNode(Direct3D11GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }
}
