/*
 * Wires the base host node to the device with a factory lambda that builds a new
 * EffectUnitRenderer from the dev, c and data arguments on each call.
 */
using System.Runtime.InteropServices;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.Direct3D11 {
  [ComVisible(false)]
  public class EffectUnitNode : EffectBinaryHostNode {
    
    public EffectUnitNode(Direct3D11GraphicsDevice graphicsDevice) 
      : base(graphicsDevice, (dev, c, data) => new EffectUnitRenderer(dev, c, data)) {}
  }
}
