/*
 * Typeless depth formats. The d32, d24s8 and d32s8 values are one below their DepthFormat
 * counterparts, and d16 is two below.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	public enum TypelessDepthFormat {
		d32 = 39,
		d24s8 = 44,
		d16 = 53,
		d32s8 = 19,
	}
}
