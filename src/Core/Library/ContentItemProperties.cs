/*
 * Plain settable pair of storage location and compression mode, with no change notification.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public sealed class ContentItemProperties
	{
		public ContentItemLocation Location { get; set; }

		public CompressionMode CompressionMode { get; set; }
	}
}
