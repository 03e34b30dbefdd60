/*
 * Draws the render window's background texture as a splash screen through a blit pipeline from
 * SplashScreenShaders and presents it. FlareApplication calls Draw on each pass of its render
 * loop. Before AppLoaded, Draw paints at full luminance and returns true. After AppLoaded restarts
 * the stopwatch, it paints with a luminance taken from the seconds elapsed and returns true until
 * SplashScreenFadeTime has passed. From then on it returns false, which tells the caller to start
 * app frames.
 */
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Player.Composition.SplashScreen;
using System.Diagnostics;

namespace SeldaVik.Player.Composition.SplashScreen
{
    public sealed class SplashScreenDrawer
    {
        private Texture2dReadView splashScreenTexture;
        private readonly RenderWindow renderWindow;        
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private SplashScreenShaders shaders;

        public SplashScreenDrawer(Direct3D11GraphicsDevice graphicsDevice, RenderWindow renderWindow)
        {
            this.graphicsDevice = graphicsDevice;
            this.renderWindow = renderWindow;
            // The splash image is the texture the window's output already holds as its background,
            // taken once here.
            this.splashScreenTexture = this.renderWindow.Output.BackgroundTexture;
            // The shaders come from the cache FlareApplication loads just before it creates this
            // drawer.
            this.shaders = new SplashScreenShaders(this.graphicsDevice);            
        }
        Stopwatch stopWatch = Stopwatch.StartNew();

        bool appLoaded = false;

        public void AppLoaded()
        {
            this.appLoaded = true;
            stopWatch.Restart();
            
        }



        public bool Draw( )
        {
          
            
            if (!appLoaded)
            {
               
               
                var options = new OutputDrawOptions()
                {
                    ClearColor = new SharpDX.Color4(0, 0, 0, 0),
                    Luminance = 1
                };

                this.renderWindow.Output.DrawTexture(graphicsDevice.GraphicsContext,
                this.splashScreenTexture, this.shaders.GetBlitPipelineStateForDisplay(), ref options);

                this.renderWindow.Present(false);


                return true;
                
               
            }
            else
            {
                // With the default fade time of 1, an elapsed 0.4 s draws another fading frame,
                // while 1.0 s or more returns false without drawing.
                var elapsedSeconds = (float)stopWatch.Elapsed.TotalSeconds;
                
               

                if (elapsedSeconds >= PlayerConfiguration.SplashScreenFadeTime)
                {
                    return false;
                }
                else
                {
                    var options = new OutputDrawOptions()
                    {
                        ClearColor = new SharpDX.Color4(0, 0, 0, 0),
                        Luminance = ValueMap.MapClamp(elapsedSeconds, PlayerConfiguration.SplashScreenFadeTime, 0, 0, 1)
                    };

                    this.renderWindow.Output.DrawTexture(graphicsDevice.GraphicsContext,
                    this.splashScreenTexture, this.shaders.GetBlitPipelineStateForDisplay(), ref options);

                    this.renderWindow.Present(false);

                    return true;

                }
               
            }
           
        }

   

      
    }
}
