/*
 * Per-channel data formats, both plain numeric and block-compressed. Implicit values run 0 to 13
 * in declaration order, so UnsignedByte is the default.
 */
using System.Resources;

namespace SeldaVik.Core.Multimedia {
	public enum ChannelFormat {
		UnsignedByte,
		SignedByte,
		HalfFloat,
		Float,
        UnsignedInt,
        SignedInt,
		UnsignedShort,
		SignedShort,
		BC1,
		BC3,
		BC4,
		BC6_Unsigned,
        BC6_Signed,
        BC7,
	}
}
