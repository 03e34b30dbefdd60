/*
 * Creates the player's single render window and shows a splash image as its background. The
 * constructor reads a package from the splash file system and loads its first item as a texture.
 * Any failure there is silently swallowed, which leaves the texture null. The first call to
 * CreateRenderWidow creates, configures, shows and presents the window, and later calls return
 * that same instance.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.IO.Package;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using Zio;

namespace SeldaVik.Player.Composition.SplashScreen
{
    public sealed class SplashScreenRenderWindowFactory : IRenderWindowFactory
    {
        private SplashFileSystem fileSystemProvider;
        private Direct3D11GraphicsDevice graphicsDevice;
        private Direct2DRenderContext d2dContext;
        private readonly Func<IReadOnlyList<IRenderWindowBehaviour>> behavioursFactory;

        private RenderWindow renderWindow;
        /// <summary>
        /// Stays null when loading in the constructor fails, and the window background is then
        /// assigned null.
        /// </summary>
        private Texture2dReadView texture;

        public unsafe SplashScreenRenderWindowFactory(Direct3D11GraphicsDevice graphicsDevice, Direct2DRenderContext d2dContext, Func<IReadOnlyList<IRenderWindowBehaviour>> behaviours, SplashFileSystem fileSystemProvider)
        {
            this.graphicsDevice        = graphicsDevice;
            this.d2dContext            = d2dContext;
            this.behavioursFactory     = behaviours;
            this.fileSystemProvider    = fileSystemProvider;

            var fileSystem = fileSystemProvider.fileSystem;

            try
            {
                var data    = fileSystem.ReadAllBytes("/data/splash.flasset");
                var reader  = PackageReader.FromByteArray(data);
                // Only the first item in the package is read; any others are ignored.
                var content = reader.Read(reader.Items[0].Id);

                // Pinning stops the array from moving while the loader reads it through the raw
                // pointer.
                fixed (byte* ptr = &content[0])
                {
                    texture = this.graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(new IntPtr(ptr), content.Length, false);
                }
            }
            catch { }
        }

        public RenderWindow CreateRenderWidow(INamed source, RenderWindowCreationOptions creationOptions)
        {
            // The window is built only once, so the source and creationOptions passed to later
            // calls have no effect.
            if (renderWindow == null)
            {
                renderWindow = new RenderWindow(graphicsDevice, d2dContext, source, creationOptions, behavioursFactory.Invoke());
                renderWindow.RenderForm.ShowIcon = false;
                // The player's window is the application: closing it closes the form, which quits,
                // instead of hiding it.
                renderWindow.RenderForm.HideOnClose = false;

                // Removing the border as well as maximizing makes the window fill the screen
                // without a frame.
                if (PlayerConfiguration.IsMaximized)
                {
                    renderWindow.RenderForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    renderWindow.RenderForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                }

                renderWindow.RenderForm.Show();
                renderWindow.IgnorePosition = true;
                renderWindow.Output.BackgroundTexture = texture;
                // Presents one frame right after showing the form, so the splash background is
                // visible before anything else renders.
                renderWindow.Present(false);
            }

            return renderWindow;
        }
    }
}
