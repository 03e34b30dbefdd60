using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.IO.Package;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.Library;

/// <summary>
/// Caches loaded content by unique id with a reference count; items read from a library file are
/// reloaded when that file's last-modified time moves forward.
/// </summary>
[ComVisible(false)]
public class ContentLoader
{
	/// <summary>
	/// One cache entry. sourcePath and LastModified stay null for items served by a registered
	/// package reader, which turns off change detection for them.
	/// </summary>
	private sealed class ContentObject
	{
		public RefCounter<object> refCountObject;

		public UPath? sourcePath;

		public DateTime? LastModified;
	}

	private Dictionary<Guid, ContentObject> contentCache = new Dictionary<Guid, ContentObject>();

	private ContentLibrary contentLibrary;

	private IContentItemLoader[] loaders;

	private List<PackageReader> packageReaders = new List<PackageReader>();

	public event EventHandler<ContentInvalidateEventArgs> ItemInvalidated;

	/// <summary>
	/// Initializes a new instance of the <see cref="T:SeldaVik.Core.Library.ContentLoader" /> class.
	/// </summary>
	/// <param name="contentLibrary">The <see cref="T:SeldaVik.Core.Library.ContentLibrary" /> to load from</param>
	/// <param name="loaders">The <see cref="T:SeldaVik.Core.Library.IContentItemLoader" /> associated with this instance</param>
	public ContentLoader(ContentLibrary contentLibrary, IContentItemLoader[] loaders)
	{
		if (contentLibrary == null)
		{
			throw new ArgumentNullException("contentLibrary");
		}
		if (loaders == null)
		{
			throw new ArgumentNullException("loaders");
		}
		this.contentLibrary = contentLibrary;
		this.loaders = loaders;
	}

	/// <summary>
	/// Registering the same reader twice is ignored. Readers are searched in the order they were
	/// added.
	/// </summary>
	public void AddPackageReader(PackageReader packageReader)
	{
		if (!packageReaders.Contains(packageReader))
		{
			packageReaders.Add(packageReader);
		}
	}

	/// <summary>
	/// Try to load an object associated with the specified content id.
	/// </summary>
	/// <typeparam name="TItem">The type of the item to load.</typeparam>
	/// <param name="contentItemId">The content id.</param>
	/// <param name="item">The item to load.</param>
	/// <returns><c>true</c> if the file was loaded successfully; otherwise <c>false</c></returns>
	public bool TryLoad<TItem>(Guid contentItemId, out TItem item)
	{
		// Returns false only when the library has no item with that id; a failure while loading
		// still throws.
		ContentItem contentItem = contentLibrary.FindById(contentItemId);
		if (contentItem != null)
		{
			item = Load<TItem>(contentItem);
			return true;
		}
		item = default(TItem);
		return false;
	}

	/// <summary>
	/// Loads an object associated with the specified content id.
	/// </summary>
	/// <typeparam name="TItem">The type of the item to load.</typeparam>
	/// <param name="contentItemId">The content id.</param>
	/// <returns>System.Object.</returns>
	public TItem Load<TItem>(Guid contentItemId)
	{
		if (TryLoad<TItem>(contentItemId, out var item))
		{
			return item;
		}
		throw new Exception("Could not find asset : " + contentItemId);
	}

	/// <summary>
	/// Loads an object associated with the specified <see cref="T:SeldaVik.Core.Library.ContentItem" />.
	/// </summary>
	/// <typeparam name="TItem">The type of the item to load.</typeparam>
	/// <param name="contentItem">The content item to load.</param>
	/// <returns>
	/// System.Object.
	/// </returns>
	public TItem Load<TItem>(ContentItem contentItem)
	{
		return (TItem)Load(contentItem);
	}

	/// <summary>
	/// Reads the item's bytes and hands them to the first loader whose CanLoad accepts it, so
	/// loader order in the array decides precedence. The new cache entry starts with the reference
	/// count RefCounter gives it, and it replaces any entry with the same id.
	/// </summary>
	private object LoadFromPackageReader(PackageReader reader, ContentItem contentItem, UPath? sourcePath, DateTime? packageLastModified)
	{
		byte[] data = reader.Read(contentItem.UniqueId);
		ByteArrayRegion region = new ByteArrayRegion(data);
		for (int i = 0; i < loaders.Length; i++)
		{
			if (!loaders[i].CanLoad(contentItem))
			{
				continue;
			}
			try
			{
				var refCountObject = new RefCounter<object>(loaders[i].Load(this, contentItem, ref region));
				contentCache[contentItem.UniqueId] = new ContentObject
				{
					refCountObject = refCountObject,
					LastModified = packageLastModified,
					sourcePath = sourcePath
				};
				return refCountObject.Instance;
			}
			catch
			{
				throw;
			}
		}
		// Reached when no loader accepts the item; nothing is cached in that case.
		throw new InvalidOperationException("Could not find any loader for " + contentItem.Name);
	}

	/// <summary>
	/// Loads an object associated with the specified <see cref="T:SeldaVik.Core.Library.ContentItem" />.
	/// </summary>
	/// <param name="contentItem">The content item to load.</param>
	/// <returns>
	/// System.Object.
	/// </returns>
	public object Load(ContentItem contentItem)
	{
		// A cache hit adds a reference, so every successful Load must be matched by one Release or
		// ReleaseId.
		if (contentCache.ContainsKey(contentItem.UniqueId))
		{
			ContentObject contentObject = contentCache[contentItem.UniqueId];
			bool flag = false;
			// Only entries loaded from a library file are checked. If the timestamp can't be read,
			// the cached instance is still used.
			if (contentObject.sourcePath.HasValue && contentLibrary.FileSystem.TryGetLastModified(contentItem.GetConvertedPath(), out var outModified) && outModified > contentObject.LastModified)
			{
				flag = true;
			}
			if (flag)
			{
				// Disposes and drops the stale instance even if other holders still reference it,
				// then falls through to a fresh load.
				InvalidateContentItem(contentItem);
			}
			else
			{
				contentObject.refCountObject.AddRef();
				return contentObject.refCountObject.Instance;
			}
		}
		// Registered package readers take precedence over loose files and are not checked for
		// changes.
		foreach (PackageReader packageReader in packageReaders)
		{
			if (packageReader.Contains(contentItem.UniqueId))
			{
				return LoadFromPackageReader(packageReader, contentItem, null, null);
			}
		}
		if (contentLibrary.FileSystem.FileExists(contentItem.GetConvertedPath()))
		{
			using PackageReader reader = PackageReader.FromByteArray(contentLibrary.FileSystem.ReadAllBytes(contentItem.GetConvertedPath()));
			// If the timestamp can't be read, outModified2 is left at default(DateTime), so any
			// later readable time counts as newer and triggers a reload.
			contentLibrary.FileSystem.TryGetLastModified(contentItem.GetConvertedPath(), out var outModified2);
			return LoadFromPackageReader(reader, contentItem, contentItem.GetConvertedPath(), outModified2);
		}
		throw new Exception("Could not find file : " + contentItem.Path);
	}

	/// <summary>
	/// Releases the asset with the specified id.
	/// </summary>
	/// <param name="assetId">Id of the asset.</param>
	public void ReleaseId(Guid assetId)
	{
		// Unknown ids are ignored. The instance is disposed only when the last reference is
		// released.
		if (contentCache.ContainsKey(assetId))
		{
			ContentObject contentObject = contentCache[assetId];
			contentObject.refCountObject.Release();
			if (contentObject.refCountObject.ReferenceCount == 0)
			{
				SeldaVik.Core.Utilities.DisposeIfNeeded(contentObject.refCountObject.Instance);
				contentCache.Remove(assetId);
			}
		}
	}

	/// <summary>
	/// Releases the specified asset.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="asset">The asset.</param>
	public void Release<T>(T asset) where T : class
	{
		// Searches by reference equality. If the asset is not found, Guid.Empty is released, which
		// does nothing unless an entry has that id.
		Guid key = Guid.Empty;
		foreach (KeyValuePair<Guid, ContentObject> item in contentCache)
		{
			if (item.Value.refCountObject.Instance == asset)
			{
				key = item.Key;
			}
		}
		ReleaseId(key);
	}

	public bool IsLoaded(ContentItem contentItem)
	{
		return contentCache.ContainsKey(contentItem.UniqueId);
	}

	/// <summary>
	/// Disposes and drops the entry regardless of its reference count. ItemInvalidated is raised
	/// only if an entry was actually removed.
	/// </summary>
	public void InvalidateContentItem(ContentItem item)
	{
		if (contentCache.ContainsKey(item.UniqueId))
		{
			SeldaVik.Core.Utilities.DisposeIfNeeded(contentCache[item.UniqueId].refCountObject.Instance);
			contentCache.Remove(item.UniqueId);
			if (this.ItemInvalidated != null)
			{
				this.ItemInvalidated(this, new ContentInvalidateEventArgs(item.UniqueId));
			}
		}
	}
}
