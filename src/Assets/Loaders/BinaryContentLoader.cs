/*
 * Returns raw bytes for items of the default binary content type by copying the region's slice
 * into a new array, so the result is separate from the source buffer.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Library;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class BinaryContentLoader : IContentItemLoader
	{
		public BinaryContentLoader()
		{
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == DefaultContentTypes.Binary;
		}
		
		public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion region)
		{
			try
			{
				// A region with Length 0 gives an empty array.
				var data = new byte[region.Length];
				Array.Copy(region.Data, region.Offset, data, 0, region.Length);
				return data;
			}
			catch
			{
				throw;
			}			
		}
	}
}
