/*
 * Hands out a fixed file system and the project's path. GetFileSystem returns the instance given
 * to the constructor, and ResolvePath returns its argument unchanged, so callers get paths exactly
 * as they passed them in.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Application;
using SeldaVik.Core.IO;
using Zio;

namespace SeldaVik.Player.Composition.FileSystem {

  [ComVisible(false)]
  public class EmbeddedProjectFileSystemProvider : IProjectFileSystemProvider {
    private readonly Project project;
    private IFileSystem fileSystem;

    public event EventHandler FileSystemChanged;
    
    public EmbeddedProjectFileSystemProvider(Project project, IFileSystem fileSystem) {
      this.project = project;
      this.fileSystem = fileSystem;
    }
    
    /// <summary>
    /// The event is raised only from here, and only when it has subscribers.
    /// </summary>
    protected void RaiseDummy() {
      if (FileSystemChanged != null) FileSystemChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Read from the project on every access rather than copied at construction.
    /// </summary>
    public string WindowsProjectPath => project.ProjectPath;

    public string ResolvePath(string path) {
      
      return path;
    }

    public IFileSystem GetFileSystem() {
      return fileSystem;
    }
  }
}
