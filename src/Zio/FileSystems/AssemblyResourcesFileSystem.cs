/*
 * Exposes an assembly's embedded manifest resources as a read-only file system. The constructor
 * captures the resource names once, and existence checks run against that list. Reads open streams
 * from the assembly on demand. ConvertPathToInternalImpl turns each path into a resource name, so
 * FileExistsImpl, DirectoryExistsImpl and OpenFileImpl share one mapping. Every mutating operation
 * throws IOException with the same message, and the timestamp and attribute getters return fixed
 * values without looking anything up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Zio.FileSystems
{
    /// <summary>
    /// A read-only <see cref="IFileSystem"/> implementation over the manifest resources of an assembly.
    /// Paths are mapped to resource names by prefixing the root namespace and replacing '/' with '.'.
    /// </summary>
    [ComVisible(false)]
    public class AssemblyResourcesFileSystem : FileSystem
    {
        private readonly Assembly assembly;
        private readonly string rootNamespace;
        /// <summary>
        /// Captured once in the constructor, so existence checks consult this list rather than
        /// asking the assembly each time.
        /// </summary>
        private readonly IReadOnlyList<string> resourceNames;

        /// <summary>
        /// Shared message for every rejected write, move, delete, copy, attribute or time change.
        /// </summary>
        protected const string FileSystemIsReadOnly = "This filesystem is read-only";

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyResourcesFileSystem"/> class.
        /// </summary>
        public AssemblyResourcesFileSystem(Assembly assembly, string rootNamespace)
        {
            if (assembly is null)
                throw new ArgumentNullException(nameof(assembly));
            if (rootNamespace is null) 
                throw new ArgumentNullException(nameof(rootNamespace));
            this.assembly = assembly;
            this.rootNamespace = rootNamespace;
            this.resourceNames = this.assembly.GetManifestResourceNames();
        }

        protected override void CreateDirectoryImpl(UPath path)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override DateTime GetLastWriteTimeImpl(UPath path)
        {
            // Resources carry no timestamp.
            return DefaultFileTime;
        }

        protected override DateTime GetCreationTimeImpl(UPath path) => DefaultFileTime;

        protected override DateTime GetLastAccessTimeImpl(UPath path) => DefaultFileTime;

        /// <summary>
        /// Reported for any path, including ones that do not exist, since no lookup is made.
        /// </summary>
        protected override FileAttributes GetAttributesImpl(UPath path) => FileAttributes.ReadOnly;

        protected override void SetAttributesImpl(UPath path, FileAttributes attributes) => throw new IOException(FileSystemIsReadOnly);

        protected override void SetCreationTimeImpl(UPath path, DateTime time) => throw new IOException(FileSystemIsReadOnly);

        protected override void SetLastAccessTimeImpl(UPath path, DateTime time) => throw new IOException(FileSystemIsReadOnly);

        protected override void SetLastWriteTimeImpl(UPath path, DateTime time) => throw new IOException(FileSystemIsReadOnly);

        protected override void CreateSymbolicLinkImpl(UPath path, UPath pathToTarget) => throw new IOException(FileSystemIsReadOnly);

        protected override bool TryResolveLinkTargetImpl(UPath linkPath, out UPath resolvedPath)
        {
            // No resource is a link, so resolution fails for every path.
            resolvedPath = default;
            return false;
        }

        protected override bool DirectoryExistsImpl(UPath path)
        {
            // A directory exists when any resource name begins with the converted path. For
            // example, root namespace "App" and path "/data" give "App.data", which matches
            // "App.data.a.txt". With no resources the answer is false.
            var resourceNamespace = ConvertPathToInternal(path);
            for (int i = 0; i  < resourceNames.Count; i++)
            {
                if (resourceNames[i].StartsWith(resourceNamespace))
                    return true;
            }
            return false;
        }

        protected override void MoveDirectoryImpl(UPath srcPath, UPath destPath)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override void DeleteDirectoryImpl(UPath path, bool isRecursive)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override void CopyFileImpl(UPath srcPath, UPath destPath, bool overwrite)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override void ReplaceFileImpl(UPath srcPath, UPath destPath, UPath destBackupPath, bool ignoreMetadataErrors)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override long GetFileLengthImpl(UPath path)
        {
            // The length comes from opening the resource stream, so a missing file surfaces as the
            // FileNotFoundException from OpenFileImpl. The stream is disposed right after.
            using (var stream = OpenFileImpl(path, FileMode.Open, FileAccess.Read))
            {
                return stream.Length;
            }
        }

        protected override bool FileExistsImpl(UPath path)
        {
            // This is an exact name match against the captured list, unlike the prefix test used
            // for directories.
            return resourceNames.Contains(ConvertPathToInternal(path));
        }

        protected override void MoveFileImpl(UPath srcPath, UPath destPath)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override void DeleteFileImpl(UPath path)
        {
            throw new IOException(FileSystemIsReadOnly);
        }

        protected override Stream OpenFileImpl(UPath path, FileMode mode, FileAccess access, FileShare share = FileShare.None)
        {
            // Only opening an existing resource for reading is allowed, and any other mode or
            // access is rejected with the read-only message. The share argument is not used.
            if (mode != FileMode.Open)
                throw new IOException(FileSystemIsReadOnly);

            if (access != FileAccess.Read)
                throw new IOException(FileSystemIsReadOnly);

            // GetManifestResourceStream returns null for an unknown name, which is turned into
            // FileNotFoundException.
            return assembly.GetManifestResourceStream(ConvertPathToInternal(path)) ?? throw new FileNotFoundException($"Could not find file '{path}'.", path.ToString());
        }

        protected override IFileSystemWatcher WatchImpl(UPath path)
        {
            return new FileSystemWatcher(this, path);
        }

        protected override IEnumerable<UPath> EnumeratePathsImpl(UPath path, string searchPattern, SearchOption searchOption, SearchTarget searchTarget)
        {
            // Reads the text at path through this file system and turns each line into a path
            // under /assets/. For example, a line "logo.png" yields "/assets/logo.png". The search
            // pattern, option and target are not applied, and ToArray reads everything before
            // returning.
            return this.ReadAllLines(path).Select(p => new UPath("/assets/" + p)).ToArray();
        }

        protected override IEnumerable<FileSystemItem> EnumerateItemsImpl(UPath path, SearchOption searchOption, SearchPredicate searchPredicate)
        {
            // Wraps each path from EnumeratePathsImpl as a FileSystemItem of this file system; the
            // predicate is not consulted.
            return EnumeratePathsImpl(path, "*", searchOption, SearchTarget.File).Select(p => new FileSystemItem(this, p, false));
        }

        protected override string ConvertPathToInternalImpl(UPath path)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(rootNamespace);
            // For an absolute path the leading slash becomes the dot after the namespace. For
            // example, root namespace "App" and path "/data/a.txt" give "App.data.a.txt".
            sb.Append(path.ToString().Replace("/", "."));
            return sb.ToString();
        }

        protected override UPath ConvertPathFromInternalImpl(string innerPath)
        {
            // There is no reverse mapping: the resource name is used as the path text unchanged.
            return innerPath;
        }

    }
}
