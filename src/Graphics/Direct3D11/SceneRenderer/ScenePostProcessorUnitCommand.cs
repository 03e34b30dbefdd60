/*
 * A queued form of one unit's Apply call, holding the context, input view and output frame buffer
 * captured when it was pushed. Execute ignores its graphicsContext argument; the unit reaches the
 * context through Context.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	[System.Runtime.InteropServices.ComVisible(false)]
	public struct ScenePostProcessorUnitCommand : IGraphicsCommand {
		public IScenePostProcessorUnit Unit;
		public IScenePostProcessorContext Context;
		public Texture2dReadView input;
		public FrameBufferView outputFrameBuffer;
		public string Name{get{return Unit.Name;} }
		public void Execute(Direct3D11GraphicsContext graphicsContext) {
			Unit.Apply(Context, input, outputFrameBuffer);
		}
	}
}
