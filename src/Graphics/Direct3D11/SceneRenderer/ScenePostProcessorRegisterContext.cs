/*
 * Builds the flat command list for a frame. BeginCollect empties it, then calls each non-null
 * post-processor delegate with this context. Those delegates append units through Register and
 * context actions through AttachCommand. The list keeps call order, which is the order used when
 * the post-processor context runs without smart ordering.
 */
using System;
using System.Collections.Generic;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ScenePostProcessorRegisterContext : IScenePostProcessorRegisterContext {
		List<ScenePostProcessorCommand> allCommands = new List<ScenePostProcessorCommand>();
		public IReadOnlyList<ScenePostProcessorCommand> Commands { get{ return allCommands; } }

		public void BeginCollect(IReadOnlyList<ScenePostProcessorDelegate> postProcessors) {
			//collect command information by issuing register calls
			allCommands.Clear();
			for (int i = 0; i < postProcessors.Count; i++) {
				if (postProcessors[i] != null) {
					postProcessors[i](this);
				}
			}
		}
		public void Register(IScenePostProcessorUnit effectUnit) {
			allCommands.Add(ScenePostProcessorCommand.AsUnit(effectUnit));
		}
		public void AttachCommand(Action<IScenePostProcessorContext> processorContextAction) {
			allCommands.Add(ScenePostProcessorCommand.AsContextCommand(processorContextAction));
		}
	}
}
