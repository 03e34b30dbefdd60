/*
 * Describes a native shader object: its name, owner id, shader stage kind and raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    [ComVisible(false)]
    public struct NativeDeviceResource
    {
        public string Name;
        public Guid OwnerId;
        public NativeDeviceResourceKind Kind;
        public IntPtr ResourcePointer;
    }
}
