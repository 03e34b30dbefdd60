using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Assets.Loaders
{
	/// <summary>
	/// Matches 2D texture items by content type id; holds the device it was constructed with.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Texture2dContentLoader : IContentItemLoader
	{
		readonly Direct3D11GraphicsDevice graphicsDevice;

		public Texture2dContentLoader(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == SeldaVik.Core.Graphics.Texture2dContentType.ContentTypeId_Guid;			
		}
	}
}
