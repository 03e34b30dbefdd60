/*
 * Shader-view counterparts of DepthFormat. Each value here is exactly one more than the matching
 * DepthFormat member.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	public enum DepthShaderViewFormat {
        d32 = 41,
		d24s8 = 46,
		d16 = 56,
		d32s8 = 21,
	}
}
