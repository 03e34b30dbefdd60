/*
 * Declares an HLSL pixel-shader node built on the EffectUnit.fx script template, with a USE_MASK
 * boolean macro in zero/one mode. All behaviour comes from EffectUnitNode, which receives the
 * device unchanged.
 */
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name="EffectUnit", Category="Direct3D11", Author="daldetro", SystemName="flt.library.direct3d11.effectunit", Header="CodeFile")]
    [Script("HLSL", "EffectUnit.fx", "fx")]
    [ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
    [ShaderByteCodeType(ShaderByteCodeType.PixelShader)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EffectUnitScriptNode : EffectUnitNode
    {
        public EffectUnitScriptNode(Direct3D11GraphicsDevice graphicsDevice)
            :base(graphicsDevice)
        {

        }
    }
}
