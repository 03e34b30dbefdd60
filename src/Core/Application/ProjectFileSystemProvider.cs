/*
 * Gives project code a file system rooted at the project folder. Every OnPathChanged from the
 * project rebuilds a SubFileSystem over the physical file system at the new path and then raises
 * FileSystemChanged. GetFileSystem returns null until the project path has been set at least once
 * after this provider was created.
 */
using SeldaVik.API;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using System;
using System.IO;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.Application
{
	public class ProjectFileSystemProvider : IProjectFileSystemProvider
	{
		readonly Project project;
		readonly IFileSystem physicalFileSystem;
		private IFileSystem fileSystem;

		public ProjectFileSystemProvider(Project project, IFileSystem physicalFileSystem)
		{
			this.project = project;
			this.physicalFileSystem = physicalFileSystem;
			project.OnPathChanged += OnPathChanged;
		}

		public string WindowsProjectPath
		{
			get
			{
				return project.ProjectPath;
			}
		}

		public string ResolvePath(string path)
		{
			if (Path.IsPathRooted(path))
			{
				return path;
			}
			else
			{
				// Relative paths are joined to the current project path, for example "C:\proj" and
				// "a.png" give "C:\proj\a.png".
				return Path.Combine(project.ProjectPath, path);
			}
		}

		public IFileSystem GetFileSystem()
		{
			return fileSystem;
		}

		private void OnPathChanged(object sender, EventArgs e)
		{
			// A trailing backslash is appended to the project path before it is converted to the
			// physical file system's path form.
			var dtp = physicalFileSystem.ConvertPathFromInternal(project.ProjectPath + @"\");
			fileSystem = new SubFileSystem(physicalFileSystem, dtp);
			if (FileSystemChanged != null)
				FileSystemChanged(this, EventArgs.Empty);
		}

		public event EventHandler FileSystemChanged;
	}
}
