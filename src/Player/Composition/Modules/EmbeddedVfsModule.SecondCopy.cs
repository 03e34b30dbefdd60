/*
 * Registers file-system services for the embedded player. Project packages are read from the entry
 * assembly's resources, while project and asset access goes through the embedded file system
 * passed to the module. FileSystemProvider combines that embedded file system with the project
 * provider for all consumers.
 */
using System.Reflection;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Core.IO.Package;
using SeldaVik.Player.Composition.FileSystem;
using Zio;
using Zio.FileSystems;
using SeldaVik.Core.Application;

namespace SeldaVik.Player.Composition.Modules
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EmbeddedVfsModule : Module
	{
		private readonly IFileSystem embeddedFs;
		private readonly string rootNameSpace;

		public EmbeddedVfsModule(string rootNameSpace, IFileSystem embeddedFs)
		{
			this.rootNameSpace = rootNameSpace;
			this.embeddedFs = embeddedFs;
		}

		protected override void Load(ContainerBuilder builder)
		{
            // Resources are looked up under the root namespace plus ".data"; for example, "App"
            // becomes "App.data". The file system is created once here and shared by the loader.
            var dataFileSystem = new AssemblyResourcesFileSystem(Assembly.GetEntryAssembly(), rootNameSpace + ".data");

			var physicalFileSystem = new PhysicalFileSystem();

			builder.Register(c => new PackageProjectLoader(dataFileSystem,c.Resolve<ILogger>()))
				.SingleInstance();
			
			// Resolving this requires a Project registration somewhere in the container.
			builder.Register(c => 
					new EmbeddedProjectFileSystemProvider(c.Resolve<Project>(),embeddedFs))
				.SingleInstance()
				.As<IProjectFileSystemProvider>();


			// The same embedded file system fills all four file-system slots of the provider.
			builder.Register(c =>
					new FileSystemProvider(embeddedFs, embeddedFs, embeddedFs, embeddedFs,
						c.Resolve<IProjectFileSystemProvider>()))
				.As<FileSystemProvider>()
				.SingleInstance();
		}
	}
}
