/*
 * Draws the render window's background texture as a splash screen each frame, at full luminance
 * until AppLoaded is called, then with a luminance computed from the time since that call. Draw
 * returns true after drawing and presenting a frame, and false once SplashScreenFadeTime seconds
 * have passed since AppLoaded, telling the caller to draw the app instead. The stopwatch runs from
 * construction, but AppLoaded restarts it, so only time after that call drives the fade.
 */
namespace SeldaVik.Player.Composition.SplashScreen
{
    using SeldaVik.Core.Maths;
    using SeldaVik.Graphics.Direct2D.Text;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.Desktop;
    using System.Diagnostics;
    using SharpDX.Direct2D1;
    using SharpDX.Mathematics.Interop;

    using Color4 = SharpDX.Color4;
    using DWrite = SharpDX.DirectWrite;
    using WIC = SharpDX.WIC;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public sealed class SplashScreenDrawer
    {
        private Texture2dReadView splashScreenTexture;
        private RenderWindow renderWindow;
        private Direct3D11GraphicsDevice graphicsDevice;
        private SplashScreenShaders shaders;
        /// <summary>
        /// Selects which branch Draw takes; it only ever goes from false to true.
        /// </summary>
        private bool appLoaded = false;
        /// <summary>
        /// Only read after AppLoaded has restarted it, so its time before loading is never used.
        /// </summary>
        private Stopwatch stopWatch = Stopwatch.StartNew();

        public SplashScreenDrawer(Direct3D11GraphicsDevice graphicsDevice, RenderWindow renderWindow)
        {
            this.graphicsDevice = graphicsDevice;
            this.renderWindow = renderWindow;
            // The texture reference is captured once here, so the window's background must already
            // be set when this drawer is built; a later reassignment is not seen.
            this.splashScreenTexture = this.renderWindow.Output.BackgroundTexture;

            shaders = new SplashScreenShaders(this.graphicsDevice);
        }

        public void AppLoaded()
        {
            appLoaded = true;
            stopWatch.Restart();
        }

        //  false -> ready to draw app!
        public bool Draw()
        {
            // Before loading: clear to transparent black and draw the texture at full luminance.
            if (!appLoaded)
            {
                var color = new Color4(0, 0, 0, 0);
                var drawOptions = new OutputDrawOptions { ClearColor = color, Luminance = 1.0f };
                renderWindow.Output.DrawTexture(
                    graphicsDevice.GraphicsContext,
                    splashScreenTexture,
                    shaders.GetBlitPipelineStateForDisplay(),
                    ref drawOptions
                );
                renderWindow.Present();
                return true;
            }

            {
                var elapsed = stopWatch.Elapsed;
                var elapsedSeconds = (float)elapsed.TotalSeconds;

                // For example, with a fade time of 0.5, a call 0.6 s after AppLoaded returns false
                // without drawing or presenting.
                if (elapsedSeconds >= PlayerConfiguration.SplashScreenFadeTime)
                {
                    return false;
                }

                var color = new Color4(0, 0, 0, 0);
                // Luminance changes with elapsed seconds over the fade window, so each frame drawn
                // during the fade gets a different brightness.
                var drawOptions = new OutputDrawOptions { ClearColor = color, Luminance = elapsedSeconds.MapClamp(PlayerConfiguration.SplashScreenFadeTime, 0, 0.0f, 1.0f) };
                renderWindow.Output.DrawTexture(
                    graphicsDevice.GraphicsContext,
                    splashScreenTexture,
                    shaders.GetBlitPipelineStateForDisplay(),
                    ref drawOptions
                );
                renderWindow.Present();
                return true;
            }
        }
    }
}
