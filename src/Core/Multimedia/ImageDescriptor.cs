using System.Resources;

namespace SeldaVik.Core.Multimedia {
	/// <summary>
	/// Layout of an image in memory: size, channels and the bytes from one row to the next.
	/// </summary>
	public struct ImageDescriptor {
		public readonly int Width;
		public readonly int Height;
		public readonly int ChannelCount;
		public readonly ChannelFormat ChannelFormat;
		public readonly ColorSpace ColorSpace;
		public readonly int RowStrideInBytes;

		public ImageDescriptor( int width, int height, int channelCount, ChannelFormat channelFormat, ColorSpace colorSpace, int rowStrideInBytes ) {
			Width = width;
			Height = height;
			ChannelCount = channelCount;
			ChannelFormat = channelFormat;
			ColorSpace = colorSpace;
			RowStrideInBytes = rowStrideInBytes;
		}
	}
}
