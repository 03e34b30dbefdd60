/*
 * Holds a native call's return code, a pointer to its image data and the native blob that owns
 * that memory. Dispose releases the blob when it is set.
 */
using System;
using SharpDX;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.Texture
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct img_memory_result : IDisposable
    {
        public long retCode;
        public DataPointer data;
        public IntPtr blob;
        public void Dispose()
        {            
            if (blob != IntPtr.Zero)
                NativeMethods.DeleteBlob(blob);
        }
    }
}
