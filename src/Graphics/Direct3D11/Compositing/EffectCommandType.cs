/*
 * Kind of compositing command: ContextCommand (value 0) or EffectUnit (value 1).
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	public enum EffectCommandType {
		ContextCommand,
		EffectUnit,
	}
}
