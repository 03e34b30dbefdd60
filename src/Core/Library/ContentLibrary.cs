/*
 * Keeps an in-memory list of content items tied to one file system. Lookups scan the whole list:
 * FindById returns the first match or null, and FindByTypeId collects every item whose exported
 * type matches, with the target type checked before the source type. Adding does not check for
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public class ContentLibrary
	{
		private IFileSystem fileSystem;
		private List<ContentItem> contentItems = new List<ContentItem>();

		public IFileSystem FileSystem => this.fileSystem;

		public void ChangeFileSystem(IFileSystem fileSystem)
		{
			// Items are cleared before the switch, so a new file system starts with an empty list.
			this.contentItems.Clear();
			this.fileSystem = fileSystem;
		}

		public ContentItem FindById(Guid uid)
		{
			foreach (var item in this.contentItems)
			{
				if (item.UniqueId == uid)
					return item;
			}
			return null;
		}

		public IReadOnlyList<ContentItem> ContentItems => this.contentItems;

		public void AddItem(ContentItem contentItem)
		{
			this.contentItems.Add(contentItem);
		}

		public void RemoveItem(ContentItem contentItem)
		{
			this.contentItems.Remove(contentItem);
		}

		public IReadOnlyList<ContentItem> FindByTypeId(Guid contentTypeId)
		{
			var result = new List<ContentItem>();
			foreach (var item in this.contentItems)
			{
				if (item.GetExportedContentType() == contentTypeId)
					result.Add(item);
			}
			return result;
		}
	}
}
