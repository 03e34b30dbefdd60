using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Player.Composition.SplashScreen
{
    /// <summary>
    /// Blit pipeline for the splash texture; the fade luminance reaches it through the output's
    /// constant multiply.
    /// </summary>
    public sealed class SplashScreenShaders
    {
        private readonly BlitShaders blitShaders;

        public SplashScreenShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.blitShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() => new BlitShaders(graphicsDevice), SchaderCollectionStorage.Default);
        }

        public PipelineState GetBlitPipelineStateForDisplay()
        {
            return this.blitShaders.Blit_Color_Multiply();
        }
    }
}
