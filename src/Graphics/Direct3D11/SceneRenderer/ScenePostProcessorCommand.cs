/*
 * A tagged entry in the post-processing command list: CommandType says whether Unit or
 * ContextAction is the meaningful field, and the three factories set them consistently. Null
 * yields a context command whose action does nothing, so empty slots in an ordered array can be
 * dispatched without a null check.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;

using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;

using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer {
	[System.Runtime.InteropServices.ComVisible(false)]
	public struct ScenePostProcessorCommand {
		public ScenePostProcessorCommandType CommandType;
		public IScenePostProcessorUnit Unit;
		public Action<IScenePostProcessorContext> ContextAction;
		public static ScenePostProcessorCommand AsUnit(IScenePostProcessorUnit unit) {
			return new ScenePostProcessorCommand() {
				CommandType = ScenePostProcessorCommandType.Unit,
				Unit = unit,
			};
		}
		public static ScenePostProcessorCommand AsContextCommand(Action<IScenePostProcessorContext> contextAction) {
			return new ScenePostProcessorCommand() {
				CommandType = ScenePostProcessorCommandType.ContextCommand,
				ContextAction = contextAction,
			};
		}
		public static ScenePostProcessorCommand Null() {
			return new ScenePostProcessorCommand() {
				CommandType = ScenePostProcessorCommandType.ContextCommand,
				ContextAction = nullContextAction
			};
		}

		/// <summary>
		/// One shared no-op delegate, so repeated calls to Null never create new delegates.
		/// </summary>
		static readonly Action<IScenePostProcessorContext> nullContextAction = c => {};
	}
}
