/*
 * Adds AcquireReadView to DynamicTexture1d. It creates a read view over the wrapped texture with
 * the same tracker the texture was registered with.
 */
using System.Runtime.InteropServices;

using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible( false )]
    public static class Texture1dExtensionMethods
    {
        public static Texture1dReadView AcquireReadView( this DynamicTexture1d texture )
        {
            return new Texture1dReadView( texture , texture.ResourceTracker );
        }
    }
}
