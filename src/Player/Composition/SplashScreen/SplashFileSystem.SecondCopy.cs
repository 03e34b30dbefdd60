/*
 * Holds a single file system in a public read-only field that is set once at construction.
 */
namespace SeldaVik.Player.Composition.SplashScreen
{
    using Zio;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class SplashFileSystem
    {
        public readonly IFileSystem fileSystem;

        public SplashFileSystem(IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }
    }
}
