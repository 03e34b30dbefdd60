/*
 * Render callbacks that take a graphics context, plus a generic form that also receives a settings
 * value of type TSettings.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
    public delegate void RenderFunction( Direct3D11GraphicsContext graphicsContext );

    public delegate void RenderFunction<TSettings>( Direct3D11GraphicsContext graphicsContext, TSettings settings );
    
}
