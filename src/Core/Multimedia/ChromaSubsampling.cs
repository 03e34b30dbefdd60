/*
 * Chroma subsampling choices. None444 has value 0, so it is the default of an unset field.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public enum ChromaSubsampling {
		None444,
		HalfHorizontal422,
		Half420,
	}
}
