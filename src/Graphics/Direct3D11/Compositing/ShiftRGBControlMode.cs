/*
 * Control modes for an RGB shift effect, with Disabled as value 0 and the default.
 */
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	public enum ShiftRGBControlMode {
		Disabled,
		SingleChannel,
		RGB,
		Luminance,
	}
}
