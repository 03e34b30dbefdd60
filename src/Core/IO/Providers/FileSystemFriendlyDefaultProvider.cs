using System;
using SeldaVik.Core.IO.Providers;
using Zio;

namespace SeldaVik.Core.IO.Providers
{
    /// <summary>
    /// Default friendly provider for type IFileSystem.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileSystemFriendlyDefaultProvider : IFriendlyDefaultProvider
    {
        private readonly FileSystemProvider fileSystemProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemFriendlyDefaultProvider" /> class.
        /// </summary>
        /// <param name="fileSystemProvider">The file system provider.</param>
        /// <exception cref="System.ArgumentNullException">fileSystemProvider</exception>
        public FileSystemFriendlyDefaultProvider(FileSystemProvider fileSystemProvider)
        {
            if (fileSystemProvider == null)
                throw new ArgumentNullException("fileSystemProvider");
            this.fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// Determines whether this instance can provide the specified type <paramref name="type" />.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="provideFriendlyFunc">The provide friendly function.</param>
        /// <returns><c>true</c> if this instance [can provide the specified type] [the specified type]; otherwise, <c>false</c>.</returns>
        public bool TryGetProvider(Type type, out Func<object> provideFriendlyFunc)
        {
            // Matches only the exact IFileSystem type, not types that implement it.
            if (type == typeof(IFileSystem))
            {
                // Resolved lazily: every call to the returned func asks the provider for the
                // physical file system again.
                provideFriendlyFunc = () => fileSystemProvider.GetFileSystem(FileSystemType.Physical);
                return true;
            }

            // The out value is never null. For unsupported types it is a func that throws
            // InvalidOperationException, so callers that ignore the false return fail with that
            // exception.
            provideFriendlyFunc = () =>
            {
                throw new InvalidOperationException("type not supported");
            };
            return false;
        }
    }
}
