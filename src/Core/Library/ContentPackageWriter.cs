using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.IO.Package;
using Zio;

namespace SeldaVik.Core.Library;

/// <summary>
/// This static class is used to build content libraries
/// </summary>
[ComVisible(false)]
public static class ContentPackageWriter
{
	/// <summary>
	/// Writes the specified file system.
	/// </summary>
	/// <param name="fileSystem">The file system.</param>
	/// <param name="path">The path.</param>
	/// <param name="items">The items.</param>
	public static void Write(IFileSystem fileSystem, UPath path, params Tuple<ContentItem, byte[]>[] items)
	{
		// The package keeps the input order. TargetContentType overrides the item's own type id
		// when it is set.
		PackageItem[] packageItems = new PackageItem[items.Length];
		for (int i = 0; i < items.Length; i++)
		{
			ContentItem item = items[i].Item1;
			byte[] data = items[i].Item2;
			packageItems[i] = new PackageItem
			{
				Info = new PackageItemInfo
				{
					Id = item.UniqueId,
					TypeId = (item.TargetContentType ?? item.ContentTypeId),
					CompressionMode = (PackageCompressionMode)item.Options.CompressionMode,
					Location = (PackageItemLocation)item.Options.ExportType,
					UncompressedLength = data.Length
				},
				Data = data
			};
		}
		fileSystem.WriteToFile(path, packageItems);
	}
}
