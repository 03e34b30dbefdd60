/*
 * Adds AcquireReadView, which creates a shader read view of an immutable texture that shares the
 * texture's ResourceTracker.
 */
using SeldaVik.Core;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class ImmutableTexture2d2dExtensionMethods
    {
        public static Texture2dReadView AcquireReadView(this ImmutableTexture2d texture)
        {
            return new Texture2dReadView(texture, texture.ResourceTracker);
        }
    }
}
