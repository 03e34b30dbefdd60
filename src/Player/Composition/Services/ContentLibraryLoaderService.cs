/*
 * Loads every content package listed for the project and preloads all assets when the service is
 * constructed. The constructor points the content library at the /data/content/ subfolder and
 * reads files.plist there as a JSON array of package paths. For each package it adds one
 * ContentItem per entry to the library and then hands the PackageReader to the content loader.
 * PreloadAssets then loads every library item and keeps the results, so Dispose can release each
 * one back to the loader.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Profiling;
using SeldaVik.Core.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Player.Composition.Services {
	[ApplicationService("Content loader")]
	public sealed class ContentLibraryLoaderService : IDisposable {
		readonly UPath contentFolder = "/data/content/";

		IProjectFileSystemProvider fileSystemProvider;
		ContentLibrary contentLibrary;
		ContentLoader contentLoader;
		ILogger logger;
		readonly UPath fileListPath = "/files.plist";

		List<object> preloadedObjects = new List<object>();

		public ContentLibraryLoaderService(ContentLibrary contentLibrary, ContentLoader contentLoader, IProjectFileSystemProvider fileSystemProvider, ILogger logger) {
			this.fileSystemProvider = fileSystemProvider;
			this.contentLibrary = contentLibrary;
			this.contentLoader = contentLoader;
			this.logger = logger;
			var ptask = new ProfileTask("Reading packages").LogBegin(logger);

			// The file list is read relative to this subfolder, so "/files.plist" here means
			// "/data/content/files.plist" in the project file system.
			IFileSystem fs = new SubFileSystem(fileSystemProvider.GetFileSystem(), contentFolder);
			contentLibrary.ChangeFileSystem(fs);
			// If files.plist is missing, ReadAllText throws and construction of the service fails.
			var fileList =JsonConvert.DeserializeObject<string[]>(fs.ReadAllText(fileListPath));

			foreach(var packagePath in fileList) {
				byte[] data = contentLibrary.FileSystem.ReadAllBytes(packagePath);
				PackageReader reader = PackageReader.FromByteArray(data);
				foreach(var pitem in reader.Items) {
					// Every item is registered at the root path and identified by Id and TypeId.
					// The package's compression and location codes are cast directly to the option
					// enums.
					var content = new ContentItem(new UPath("/"),
						"/",
						pitem.Id,
						pitem.TypeId,
						new ContentItemOptions {
							CompressionMode = (CompressionMode)pitem.CompressionMode,
							ExportType = (ExportType)pitem.Location,

						});
					contentLibrary.AddItem(content);
				}
				contentLoader.AddPackageReader(reader);
			}


			// Preloading runs only after the loop, once the items and reader of every package have
			// been added.
			var ltask = new ProfileTask("Loading assets").LogBegin(logger);
			PreloadAssets();
			ltask.LogEnd(logger);
			
			ptask.LogEnd(logger);

		}

		public void PreloadAssets() {
			// preload all known assets
			foreach(ContentItem item in contentLibrary.ContentItems) {
				preloadedObjects.Add(contentLoader.Load(item));
			}
		}

		/// <summary>
		/// Releases each object that PreloadAssets added, in the order it was loaded.
		/// </summary>
		public void Dispose() {
			foreach(var o in preloadedObjects)
				contentLoader.Release(o);
		}
		
	}
}
