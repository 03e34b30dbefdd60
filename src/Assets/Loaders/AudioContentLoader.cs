/*
 * Plugs audio into the content pipeline: items whose type id matches the audio content type are
 * turned into AudioData, which is built directly from the byte region passed by reference.
 */
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Core.Multimedia;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class AudioContentLoader : IContentItemLoader
	{		
		public AudioContentLoader()
		{
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == AudioContentType.ContentTypeId_Guid;
		}
		
		public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion region)
		{
			try
			{
				return new AudioData(ref region);
			}
			catch
			{
				throw;
			}			
		}
	}
}
