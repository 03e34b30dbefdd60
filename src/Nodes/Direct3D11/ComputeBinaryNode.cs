/*
 * Passes the Direct3D 11 device and a factory lambda to the base host node; each call of that
 * lambda builds a new ShaderLayerComputeRenderer from its three arguments.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerShaders;

namespace SeldaVik.Nodes.Direct3D11 {
  [ComVisible(false)]
  public class ComputeBinaryNode : EffectBinaryHostNode {
    public ComputeBinaryNode(Direct3D11GraphicsDevice graphicsDevice) 
      : base(graphicsDevice, (dev, c, data) => new ShaderLayerComputeRenderer(dev, c, data)) {}
  }
}
