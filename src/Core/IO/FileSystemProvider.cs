/*
 * Holds four fixed file systems plus a project provider and hands one out per FileSystemType, so
 * callers pick storage by category rather than by object.
 */
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.IO
{
    public class FileSystemProvider
    {
        private readonly IFileSystem _physicalFileSystem;
        private readonly IFileSystem _assetFileSystem;
        private readonly IFileSystem _userData;
        private readonly IFileSystem _systemData;

        private readonly IProjectFileSystemProvider _projectFileSystemProvider;

        /// <summary>
        /// Exposed so that path helpers can reach the project's WindowsProjectPath.
        /// </summary>
        public IProjectFileSystemProvider ProjectFileSystemProvider => _projectFileSystemProvider;

        public FileSystemProvider(IFileSystem physicalFileSystem, IFileSystem assetFileSystem, IFileSystem userData, IFileSystem systemData, IProjectFileSystemProvider projectFileSystemProvider)
        {
            _physicalFileSystem = physicalFileSystem;
            _assetFileSystem = assetFileSystem;
            _userData = userData;
            _systemData = systemData;

            _projectFileSystemProvider = projectFileSystemProvider;
        }

        public IFileSystem GetFileSystem(FileSystemType fileSystemType)
        {
            if (fileSystemType == FileSystemType.Assets)
                return _assetFileSystem;

            if (fileSystemType == FileSystemType.UserData)
                return _userData;

            if (fileSystemType == FileSystemType.SystemData)
                return _systemData;

            // The project file system is fetched through the provider on each call instead of
            // being stored at construction.
            if (fileSystemType == FileSystemType.Project)
                return _projectFileSystemProvider.GetFileSystem();

            // Physical, and any enum value not tested above, falls through to the physical file
            // system.
            return _physicalFileSystem;
        }
    }
}
