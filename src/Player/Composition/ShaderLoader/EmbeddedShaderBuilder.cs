/*
 * Supplies precompiled shader bytecode from a cache in the Assets file system instead of compiling
 * shaders. Load reads either a packed archive at /data/shadercache.flasset or, failing that, a
 * loose layout of files.json plus a bytecode folder, and files every entry under its source path.
 * GetByteCode looks up the path and then scans that path's variants for one equal to the request.
 * The logger-only constructor leaves the cache empty until Load is called, and each loading phase
 * is timed with ProfileTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Core.Library;
using SeldaVik.Core.Profiling;
using SeldaVik.Runtime;
using Newtonsoft.Json;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Player.Composition.ShaderLoader
{
	using SharpDX.Direct3D;

	[System.Runtime.InteropServices.ComVisible(false)]
	public class EmbeddedShaderBuilder : IShaderByteCodeBuilder
	{
		/// <summary>
		/// The packed cache at this path is checked first; the loose layout is only a fallback.
		/// </summary>
		readonly Zio.UPath packagedFileName = new Zio.UPath("/data/shadercache.flasset");
		private FileSystemProvider fileSystemProvider;
		private ILogger logger;

		/// <summary>
		/// Each key is a shader source path, and its list holds every compiled variant (type, entry
		/// point, defines) of that file.
		/// </summary>
		private Dictionary<string, List<ShaderCacheElement>> descriptors =
			new Dictionary<string, List<ShaderCacheElement>>();

		/// <summary>
		/// With this constructor the cache stays empty, so GetByteCode throws until Load has run.
		/// </summary>
		public EmbeddedShaderBuilder(ILogger logger)
		{
			this.logger = logger;
		}

		public EmbeddedShaderBuilder(FileSystemProvider fileSystemProvider, ILogger logger)
		{
			this.logger = logger;
			this.fileSystemProvider = fileSystemProvider;
			Load(fileSystemProvider);
		}

		/// <summary>
		/// Load appends to the existing descriptors without clearing them, so a second call adds
		/// duplicates; lookup returns the first match.
		/// </summary>
		public void Load(FileSystemProvider fileSystemProvider)
		{
			this.fileSystemProvider = fileSystemProvider;

			var assetFileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Assets);


			ProfileTask rootProfileTask =
				new ProfileTask("Reading shader cache").LogBegin(logger);

			if (assetFileSystem.FileExists(packagedFileName))
			{
				var pckTask = new ProfileTask("Reading shader package")
					.LogBegin(logger);

				var contentArchive = PackageReader.FromByteArray(assetFileSystem.ReadAllBytes(packagedFileName));

				pckTask.LogEnd(logger);

				var infoTask = new ProfileTask("Reading shader cache info")
					.LogBegin(logger);

				var expectedContentType = DefaultContentTypes.ShaderCacheInfo;
				// First() throws if the archive holds no package of the cache-info type.
				var infoPackageId = contentArchive.GetPackageOfType(expectedContentType).First();
				var jsonLibraryString = contentArchive.ReadString(infoPackageId);
				
				var content =
					JsonConvert.DeserializeObject<List<ShaderCacheDTO>>(jsonLibraryString);

				infoTask.LogEnd(logger);


				var dataTask = new ProfileTask("Reading shader cache data")
					.LogBegin(logger);

				foreach (var compiledDescriptor in content)
				{
					// The compiled file's name without its extension must be a GUID naming the
					// package that holds the bytecode; otherwise the Guid constructor throws
					// FormatException.
					UPath compiledPath = new UPath("/" + compiledDescriptor.CompiledEffectPath);
					var packageId = new Guid(compiledPath.GetNameWithoutExtension());
					var bytecode = contentArchive.Read(packageId);
					AddDescriptor(compiledDescriptor,bytecode);
				}

				dataTask.LogEnd(logger);
			}
			else
			{
				string archivePath = "/data/shadercache/";
				string bytecodePath = "/data/shadercache/bytecode/";
				string cachePath = archivePath + "files.json";

				var infoTask = new ProfileTask("Reading shader cache info")
					.LogBegin(logger);

				var content =
					JsonConvert.DeserializeObject<List<ShaderCacheDTO>>(assetFileSystem
						.ReadAllText(cachePath));

				infoTask.LogEnd(logger);


				var dataTask = new ProfileTask("Reading shader cache data")
					.LogBegin(logger);

				foreach (var compiledDescriptor in content)
				{
					// In the loose layout, CompiledEffectPath is relative to the bytecode folder.
					string compiledPath = bytecodePath +compiledDescriptor.CompiledEffectPath;
					var bytecode = assetFileSystem.ReadAllBytes(compiledPath);
					AddDescriptor(compiledDescriptor,bytecode);
				}

				dataTask.LogEnd(logger);
			}

			rootProfileTask.LogEnd(logger);
		}

		private void AddDescriptor(ShaderCacheDTO dto,byte[] byteCode)
		{
			// The list for the path is fetched or created, so variants of one source file
			// accumulate together.
			List<ShaderCacheElement> elements = null;
			if (descriptors.ContainsKey(dto.Path))
			{
				elements = descriptors[dto.Path];
			}
			else
			{
				elements = new List<ShaderCacheElement>();
				descriptors.Add(dto.Path, elements); 
			}

			elements.Add(
				new ShaderCacheElement(
					new ShaderDescriptor(dto.Path, dto.ShaderType, dto.EntryPoint, dto.Defines),
					new ShaderByteCode(dto.ShaderType, byteCode)
				)
			);
		}

		public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
		{
			// An unknown path throws KeyNotFoundException here, before the scan below.
			var elements = descriptors[shaderDescriptor.Path];
			
			for(int i=0;i<elements.Count;i++)
			{
				if (elements[i].descriptor.IsEqual(shaderDescriptor))
				{
					return elements[i].bytecode;
				}
			}
			
			// This is reached when the path is known but none of its variants matches the
			// requested type, entry point or defines.
			throw new InvalidOperationException("This shader was not registered in cache");
		}

		public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
		{
			return string.Empty;
		}

		/// <summary>
		/// Pairs a descriptor with its bytecode so the scan in GetByteCode can return the matching
		/// bytes.
		/// </summary>
		private class ShaderCacheElement
		{
			public readonly ShaderDescriptor descriptor;
			public readonly ShaderByteCode bytecode;

			public ShaderCacheElement(ShaderDescriptor descriptor, ShaderByteCode bytecode)
			{
				this.descriptor = descriptor;
				this.bytecode = bytecode;
			}
		}

		/// <summary>
		/// Each JSON entry in the cache info is deserialized into this shape, with fields bound by
		/// name.
		/// </summary>
		public class ShaderCacheDTO
		{
			public string CompiledEffectPath;
			public string Path;
			public ShaderByteCodeType ShaderType;
			public string EntryPoint;
			public ShaderMacro[] Defines;
		}
	}
}
