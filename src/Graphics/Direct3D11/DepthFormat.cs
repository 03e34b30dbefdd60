/*
 * Depth buffer formats with explicit values. DepthShaderViewFormat and TypelessDepthFormat reuse
 * the same member names with their own values.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	public enum DepthFormat {
		d32 = 40,
		d24s8 = 45,
		d16 = 55,
		d32s8 = 20,
	}
}
