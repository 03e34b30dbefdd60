/*
 * Declares a root patch node in the Direct3D11 category whose attributes tag it with an HLSL
 * script file, LayerShader.fx, and the Effect byte code type; its constructor gives the base host
 * a factory that builds a ShaderLayerRenderer on each call.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11  {
  
  [RootPatchNode(Name = "LayerShader", Category = "Direct3D11", Author = "jdoe", SystemName = "flt.library.direct3d11.renderlayershader", Header = "CodeFile")]
  [Script("HLSL", "LayerShader.fx", "fx")]
  [ShaderByteCodeType(ShaderByteCodeType.Effect)]
  [ComVisible(false)]
  public class LayerShaderNode : EffectBinaryHostNode {
    /// <summary>
    /// Same base wiring as the other host nodes; only the renderer type the lambda builds differs.
    /// </summary>
    public LayerShaderNode(Direct3D11GraphicsDevice graphicsDevice) 
      : base(graphicsDevice, (dev, c, data) => new ShaderLayerRenderer(dev, c, data)) {}
  }
}
