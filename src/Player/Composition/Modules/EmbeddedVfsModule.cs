/*
 * Registers the file access the player uses when it runs from embedded data. PackageProjectLoader
 * reads from the entry assembly's resources under rootNameSpace + ".data". The project file system
 * provider and FileSystemProvider both work on the single embedded file system passed in. The
 * provider resolves Project from the container, so Project must be registered before it is
 * resolved.
 */
using Autofac;
using Module = Autofac.Module;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Player.Composition.FileSystem;
using SeldaVik.Player.Composition.ShaderLoader;
using System.Reflection;

using Zio.FileSystems;
using Zio;
using SeldaVik.Core.Application;
namespace SeldaVik.Player.Composition.Modules {
	public class EmbeddedVfsModule : Module {
		IFileSystem embeddedFs;
		string rootNameSpace;

		public EmbeddedVfsModule(string rootNameSpace, IFileSystem embeddedFs) {
			this.rootNameSpace = rootNameSpace;
			this.embeddedFs = embeddedFs;
		}

		protected override void Load(ContainerBuilder builder) {
			var pfs = new Zio.FileSystems.PhysicalFileSystem();

			// Created once when the module loads and shared by the single PackageProjectLoader.
			var dataFileSystem = new Zio.FileSystems.AssemblyResourcesFileSystem(Assembly.GetEntryAssembly(), rootNameSpace + ".data");
			builder.Register(c => new PackageProjectLoader(dataFileSystem, c.Resolve<ILogger>()))
				.SingleInstance();
			builder.Register(c => new EmbeddedProjectFileSystemProvider(c.Resolve<Project>(), embeddedFs))
				.SingleInstance()
				.As<IProjectFileSystemProvider>();
			// The same embedded file system fills all four file-system arguments of
			// FileSystemProvider.
			builder.Register(c => new FileSystemProvider(embeddedFs, embeddedFs, embeddedFs, embeddedFs, c.Resolve<IProjectFileSystemProvider>()))
				.As<FileSystemProvider>()
				.SingleInstance();
		}

	}
}
