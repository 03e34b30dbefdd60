/*
 * Wraps the file system the splash screen loads its shaders from, giving the container a distinct
 * type to resolve it by.
 */
namespace SeldaVik.Player.Composition.SplashScreen
{
    public class SplashFileSystem
    {
        public readonly Zio.IFileSystem fileSystem;
        public SplashFileSystem( Zio.IFileSystem fileSystem)
        {
            this.fileSystem = fileSystem;
        }
    }
}
