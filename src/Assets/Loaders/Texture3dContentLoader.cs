/*
 * Loads 3D textures for items with the matching type id. It pins the region's byte array and
 * passes the device's resource factory a pointer to the region's first byte, along with its
 * length.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Assets.Loaders
{
	/// <summary>
	/// Matches 3D texture items by content type id and loads them on the device it was constructed with.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class Texture3dContentLoader : IContentItemLoader
	{
		readonly Direct3D11GraphicsDevice graphicsDevice;

		public Texture3dContentLoader(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == SeldaVik.Core.Graphics.Texture3dContentType.ContentTypeId_Guid;			
		}

		public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion region)
		{
			// The pin keeps the array's address fixed while the native load reads from it.
			var handle = GCHandle.Alloc(region.Data, GCHandleType.Pinned);
			try
			{
				var start = IntPtr.Add(handle.AddrOfPinnedObject(), region.Offset);
				return graphicsDevice.ResourceFactory.LoadTexture3dFromMemory(start, region.Length);
			}
			finally
			{
				// This runs in finally, so a failed load still leaves the array unpinned and
				// movable.
				handle.Free();
			}
		}
	}
}
