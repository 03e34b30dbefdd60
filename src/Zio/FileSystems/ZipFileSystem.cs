/*
 * Exposes a System.IO.Compression ZipArchive as a Zio file system. Zio paths map to entry names by
 * dropping or adding the leading slash, directories exist only as name prefixes or as entries
 * ending in "/", and file reads and writes go through entry streams. Moving, copying and replacing
 * throw IOException. The static Create and Open helpers hand back the archive as a disposable that
 * the caller must release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Zio;
#pragma warning disable 1591
namespace Zio.FileSystems
{
    /// <summary>
    /// A Zip archive IFileSystem.
    /// </summary>
    /// <seealso cref="Zio.FileSystem" />
    public class ZipFileSystem : FileSystem
    {
        private readonly ZipArchive zipArchive;
        protected const string ArchiveIsReadOnly = "This zip archive is opened in read-only mode";
        protected const string FileSystemIsReadOnly = "This filesystem is read-only";
        /// <summary>
        /// Compression level used for every entry that OpenFileImpl creates.
        /// </summary>
        public CompressionLevel DefaultCompressionLevel = CompressionLevel.Fastest;
        public ZipFileSystem(ZipArchive zipArchive)
        {
            if (zipArchive == null)
            {
                throw new ArgumentNullException(nameof(zipArchive));
            }
            this.zipArchive = zipArchive;
        }
        /// <summary>
        /// Nothing to do: a zip has no separate directory objects, and a directory appears once an
        /// entry under it is created.
        /// </summary>
        protected override void CreateDirectoryImpl(UPath path)
        {
        }
        protected override bool DirectoryExistsImpl(UPath path)
        {
            var internalPath = ConvertPathToInternal(path);
            // The trailing slash limits the prefix test to whole names, e.g. "data" becomes
            // "data/" so "database.bin" does not count; for the root the internal path is empty
            // and any entry makes it exist.
            if (internalPath.Length > 0 && !internalPath.EndsWith("/"))
                internalPath += "/";
            return zipArchive.Entries.Where(e => e.FullName.StartsWith(internalPath)).FirstOrDefault() != null;
        }
        protected override void MoveDirectoryImpl(UPath srcPath, UPath destPath)
        {
            throw new IOException(FileSystemIsReadOnly);
        }
        protected override void DeleteDirectoryImpl(UPath path, bool isRecursive)
        {
            throw new IOException(FileSystemIsReadOnly);
        }
        protected override bool TryGetLastModifiedImpl(UPath path, out DateTime dateTime)
        {
            // The out value is only a placeholder; false tells callers that no timestamp is
            // available.
            dateTime = DateTime.Now;
            return false;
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
            if (!FileExistsImpl(path))
            {
                throw new FileNotFoundException("Could not find file in zip archive", path.ToString());
            }
            // ZipArchiveEntry.Length is the uncompressed size.
            return zipArchive.GetEntry(ConvertPathToInternal(path)).Length;
        }
        protected override bool FileExistsImpl(UPath path)
        {
            var entry = zipArchive.GetEntry(ConvertPathToInternal(path));
            if (entry != null)
            {
                // Directory entries end in "/", so their Name is empty and they are not reported
                // as files.
                return entry.Name != string.Empty;
            }
            return false;
        }
        protected override void MoveFileImpl(UPath srcPath, UPath destPath)
        {
        }
        protected override void DeleteFileImpl(UPath path)
        {
            // Removes the entry; ZipArchiveEntry.Delete throws NotSupportedException unless the
            // archive is in Update mode.
            zipArchive.GetEntry(ConvertPathToInternal(path)).Delete();
        }
        protected override Stream OpenFileImpl(UPath path, FileMode mode, FileAccess access, FileShare share = FileShare.None)
        {
            // A read-only archive accepts only FileMode.Open with FileAccess.Read; the requested
            // share mode is not used.
            if (mode != FileMode.Open && zipArchive.Mode == ZipArchiveMode.Read)
            {
                throw new IOException(ArchiveIsReadOnly);
            }
            if (access != FileAccess.Read && zipArchive.Mode == ZipArchiveMode.Read)
            {
                throw new IOException(ArchiveIsReadOnly);
            }
            
            var internalPath = ConvertPathToInternal(path);
            // OpenOrCreate and CreateNew are reduced to Open or Create before dispatch, while
            // Append and Truncate end in NotSupportedException.
            if (mode == FileMode.OpenOrCreate)
            {
                mode = FileExists(path) ? FileMode.Open : FileMode.Create;
            }
            if (mode == FileMode.CreateNew)
            {
                if (FileExists(path))
                    throw new IOException("File already exists");
                mode = FileMode.Create;
            }
            if (mode == FileMode.Open)
            {
                return zipArchive.GetEntry(internalPath).Open();
            }
            if (mode == FileMode.Create)
            {
                // ZipArchive allows two entries with the same name, so in Update mode the old
                // entry is removed before a new one is created.
                if (zipArchive.Mode == ZipArchiveMode.Update)
                    zipArchive.GetEntry(internalPath)?.Delete();
                return zipArchive.CreateEntry(internalPath, DefaultCompressionLevel).Open();
            }
            if (mode == FileMode.CreateNew)
            {
                return zipArchive.CreateEntry(internalPath, DefaultCompressionLevel).Open();
            }
            throw new NotSupportedException();
        }
        protected override IEnumerable<UPath> EnumeratePathsImpl(UPath path, string searchPattern, SearchOption searchOption, SearchTarget searchTarget)
        {
            // The internal path is taken before SearchPattern.Parse, which receives path by ref;
            // for the root it is empty, so every entry passes the prefix test.
            var internalPath = ConvertPathToInternal(path);
            var search = SearchPattern.Parse(ref path, ref searchPattern);
            if (searchTarget == SearchTarget.Directory)
            {
                // Only entries stored with a trailing slash are listed as directories; without
                // AllDirectories, only those whose parent equals path are kept, and no search
                // pattern is applied.
                return zipArchive.Entries.Where(za => za.FullName.EndsWith("/") && za.FullName.StartsWith(internalPath)).Select(za => ConvertPathFromInternalImpl(za.FullName))
                    .Where(e => searchOption == SearchOption.AllDirectories || e.GetDirectory() == path);
            }
            if (searchTarget == SearchTarget.File)
            {
                // Files are entries without a trailing slash, filtered by depth and then matched
                // against the parsed search pattern; ToArray snapshots the names before filtering.
                return
                    zipArchive.Entries.Where(za => !za.FullName.EndsWith("/") && za.FullName.StartsWith(internalPath))
                        .Select(za => ConvertPathFromInternalImpl(za.FullName))
                        .ToArray()
                        .Where(e => searchOption == SearchOption.AllDirectories || e.GetDirectory() == path)
                        .Where(e => search.Match(e));
            }
            // Any other target returns directories first, then files.
            return EnumeratePathsImpl(path, searchPattern, searchOption, SearchTarget.Directory)
                .Concat(EnumeratePathsImpl(path, searchPattern, searchOption, SearchTarget.File));
        }
        protected override string ConvertPathToInternalImpl(UPath path)
        {
            return path.ToString().Substring(1);
        }
        protected override UPath ConvertPathFromInternalImpl(string innerPath)
        {
            return "/"+innerPath;
        }
        protected override IFileWatcher CreateWatcherImpl(UPath path)
        {
            return new NullFileWatcher(path);
        }
        public static ZipFileSystem Create(IFileSystem parentFileSystem, UPath path, out IDisposable toDispose)
        {
            // Creates or truncates the file on the parent file system and writes a new archive;
            // the returned disposable is the ZipArchive, and disposing it completes the archive.
            var zip = new ZipArchive(parentFileSystem.OpenFile(path,FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create);
            toDispose = zip;
            return new ZipFileSystem(zip);
        }
        public static ZipFileSystem Open(IFileSystem parentFileSystem, UPath path, out IDisposable toDispose)
        {
            // The archive is opened read-only, so opening a file through the returned file system
            // in any mode but Open, or for anything but reading, throws IOException.
            var zip = new ZipArchive(parentFileSystem.OpenFile(path, FileMode.Open, FileAccess.Read), ZipArchiveMode.Read);
            toDispose = zip;
            return new ZipFileSystem(zip);
        }
    }
}
