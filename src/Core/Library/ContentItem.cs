/*
 * Represents one library entry: a fixed unique id and source content type, a renamable path whose
 * file name without extension is its display name, and per-item options. Option changes are
 * re-raised as this item's own PropertyChanged or AutoReloadChanged events, with the item as
 * sender, so listeners subscribe to the item rather than to its options. An optional target type
 * overrides the content type reported for export lookups.
 */
using System;
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public class ContentItem
	{
		private UPath? originalPath;
		private UPath path;
		private readonly Guid uniqueId;
		private readonly Guid contentTypeId;
		private ContentItemOptions options;

		public object ConvertOptions;

		public string Name => this.path.GetNameWithoutExtension();

		public Guid UniqueId => this.uniqueId;

		public UPath? OriginalPath => this.originalPath;

		public UPath Path => this.path;

		public Guid ContentTypeId => this.contentTypeId;

		public Guid? TargetContentType { get; set; }

		public int ThumbnailId { get; set; }

		public object ThumbnailTag { get; set; }

		public ContentItemOptions Options => this.options;

		public event EventHandler AutoReloadChanged;

		public event EventHandler PropertyChanged;

		public ContentItem(UPath? originalPath, UPath path, Guid uniqueId, Guid contentTypeId, ContentItemOptions options)
		{
			this.originalPath = originalPath;
			this.path = path;
			this.uniqueId = uniqueId;
			this.contentTypeId = contentTypeId;
			this.options = options;
			// The item subscribes to the options object it is given and does not unsubscribe, so
			// that options object keeps a reference to this item.
			this.options.AutoReloadChanged += this.Options_AutoReloadChanged;
			this.options.PropertyChanged += this.Options_PropertyChanged;
		}

		private void Options_PropertyChanged(object sender, EventArgs e)
		{
			this.PropertyChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Options_AutoReloadChanged(object sender, EventArgs e)
		{
			this.AutoReloadChanged?.Invoke(this, EventArgs.Empty);
		}

		public void Rename(UPath path)
		{
			this.path = path;
		}

		public override string ToString()
		{
			return this.Name;
		}

		public Guid GetExportedContentType()
		{
			// With no target type set, the item is exported as its own source type.
			return this.TargetContentType.HasValue ? this.TargetContentType.Value : this.contentTypeId;
		}
	}
}
