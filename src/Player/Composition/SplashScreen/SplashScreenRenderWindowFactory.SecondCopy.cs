/*
 * Creates at most one splash render window: a borderless, maximized form without an icon, shown at
 * once with the stored texture as its output background and presented immediately. Later calls
 * return that same window and ignore the source and options they pass.
 */
namespace SeldaVik.Player.Composition.SplashScreen
{
    using SeldaVik.Core;
    using SeldaVik.Core.IO.Texture;
    using SeldaVik.Graphics.Direct2D;
    using SeldaVik.Graphics.Direct2D.Text;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Desktop;
    using SeldaVik.Graphics.VR;
    using SeldaVik.Views.Timeline;
    using SeldaVik.Views.Timeline.Commands;
    using SharpDX.Direct2D1;
    using SharpDX.DXGI;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Zio;
    using Matrix = SharpDX.Mathematics.Interop.RawMatrix3x2;
    using Rectangle = SharpDX.Mathematics.Interop.RawRectangleF;

    [ComVisible(false)]
    public sealed class SplashScreenRenderWindowFactory : IRenderWindowFactory
    {
        private SplashFileSystem fileSystemProvider;
        private Direct3D11GraphicsDevice graphicsDevice;
        private Direct2DRenderContext d2dContext;
        private readonly Func<IReadOnlyList<IRenderWindowBehaviour>> behavioursFactory;
        private RenderWindow renderWindow;
        private Texture2dReadView texture;

        public RenderWindow CreateRenderWidow(INamed source, RenderWindowCreationOptions creationOptions)
        {
            if (renderWindow == null)
            {
                // The behaviours factory is invoked only here, so the behaviours are built once,
                // for the single window.
                renderWindow = new RenderWindow(
                    graphicsDevice,
                    d2dContext,
                    source,
                    creationOptions,
                    behavioursFactory()
                );

                renderWindow.RenderForm.ShowIcon = false;
                renderWindow.RenderForm.FormBorderStyle = FormBorderStyle.None;
                renderWindow.RenderForm.WindowState = FormWindowState.Maximized;
                renderWindow.RenderForm.Show();
                // Set after the form is shown maximized.
                renderWindow.IgnorePosition = true;


                // Set before the first Present so the very first frame shows the splash.
                // SplashScreenDrawer reads BackgroundTexture in its constructor, so it must be
                // created after this method has run.
                renderWindow.Output.BackgroundTexture = texture;
                renderWindow.Present();
            }

            return renderWindow;
        }
    }
}
