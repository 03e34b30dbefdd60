/*
 * Byte-sized clear flags. None is 0, and Depth | Stencil gives 3.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11 {
	[Flags]
	public enum ClearOptions : byte {
		None = 0, Depth=1, Stencil=2, ColorPerChannel=4
	}
}
