/*
 * Loads font content as DirectWrite font collections. The first load of an item parses its bytes
 * into a DelegateFontLoader, which is cached under the item's UniqueId. Every load, first or
 * repeated, then builds a fresh font collection from that cached loader.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Library;
using SeldaVik.Graphics.Direct2D;
using SharpDX.DirectWrite;

namespace SeldaVik.Assets.Loaders
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class FontContentLoader : IContentItemLoader
	{
		readonly Factory directWriteFactory;
		Dictionary<Guid, DelegateFontLoader> fontLoaders = new Dictionary<Guid, DelegateFontLoader>();

		public FontContentLoader(Factory directWriteFactory)
		{
			this.directWriteFactory = directWriteFactory;
		}
		
		public bool CanLoad(ContentItem contentItem)
		{
			return contentItem.ContentTypeId == FontAssetTypeId.ContentTypeId;			
		}
		
		public object Load(ContentLoader contentLoader, ContentItem contentItem, ref ByteArrayRegion region)
		{
			// On a repeat load of the same UniqueId the region is not read again, so different
			// bytes passed for that id have no effect.
			if (!fontLoaders.ContainsKey(contentItem.UniqueId))
			{
				fontLoaders.Add(contentItem.UniqueId,
				                DelegateFontLoader.FromBinaryData(directWriteFactory, region.Data, region.Offset, region.Length));				
			}
			return DelegateFontLoader.CreateFontCollection(directWriteFactory, fontLoaders[contentItem.UniqueId]);
		}
	}
}
