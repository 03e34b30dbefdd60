/*
 * Pixel channel orders and colour models, with Unspecified at value 0 as the default.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public enum ColorSpace {
		Unspecified, RGB, BGR, Alpha, GrayScale, YCrCb, YCoCg, Yuv
	}
}
