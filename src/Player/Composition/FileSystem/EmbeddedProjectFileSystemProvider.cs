/*
 * Exposes one fixed file system to the project layer. GetFileSystem returns the instance given at
 * construction, ResolvePath passes paths through unchanged, and the project path comes straight
 * from the Project instance.
 */
using System;
using Zio;
using Zio.FileSystems;
using SeldaVik.Core;
using SeldaVik.Core.Application;
namespace SeldaVik.Player.Composition.FileSystem {
	public class EmbeddedProjectFileSystemProvider : SeldaVik.Core.IO.IProjectFileSystemProvider {
		private readonly Project project;
		private Zio.IFileSystem fileSystem;

		public event EventHandler FileSystemChanged;
		public EmbeddedProjectFileSystemProvider(Project project, IFileSystem fileSystem) {
			this.project = project;
			this.fileSystem = fileSystem;
		}
		/// <summary>
		/// FileSystemChanged is raised only when this method is called; nothing in this class
		/// replaces the file system.
		/// </summary>
		protected void RaiseDummy() {
			FileSystemChanged?.Invoke(this, EventArgs.Empty);
		}
		public string WindowsProjectPath => project.ProjectPath;

		public string ResolvePath(string path) {
			return path;
		}

		public IFileSystem GetFileSystem() {
			return fileSystem;
		}
	}
}
