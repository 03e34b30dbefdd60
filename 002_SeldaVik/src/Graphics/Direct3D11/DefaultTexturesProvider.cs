using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Device = SharpDX.Direct3D11.Device;
using Resource = SharpDX.Direct3D11.Resource;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Owns the white and black read views and releases them in Dispose; callers borrow them and
    /// must not dispose them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefaultTexturesProvider : IDisposable
    {
        private Texture2dReadView whiteTexture;
        private Texture2dReadView blackTexture;

        public Texture2dReadView WhiteTexture { get { return whiteTexture; } }
        public Texture2dReadView BlackTexture { get { return blackTexture; } }

        public void Dispose()
        {
            Utilities.SafeDispose(ref whiteTexture);
            Utilities.SafeDispose(ref blackTexture);
        }
    }

}
