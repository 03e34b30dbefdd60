/*
 * Turns items of the default text content type into a string by decoding the region's bytes with
 * Encoding.Default, so the result depends on the platform's default encoding.
 */
using System.Text;
using SeldaVik.Core;
using SeldaVik.Core.Library;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class TextContentLoader : IContentItemLoader
	{
		public TextContentLoader()
		{
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == DefaultContentTypes.Text;
		}
		
		public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion region)
		{
			try
			{
				return Encoding.Default.GetString(region.Data, region.Offset, region.Length);
			}
			catch
			{
				throw;
			}			
		}
	}
}
