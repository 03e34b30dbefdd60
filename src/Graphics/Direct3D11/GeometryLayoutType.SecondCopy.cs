/*
 * Chooses between a preset vertex layout and a custom one. Preset is value 0.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	public enum GeometryLayoutType {
		Preset, Custom
    }
}
