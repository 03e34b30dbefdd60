/*
 * Maps the structured-buffer write option to the Direct3D 11 unordered-access view buffer flag
 * used when creating the view.
 */
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public static class StructuredBufferWriteViewOptionExtensions
    {
        public static UnorderedAccessViewBufferFlags GetNativeViewFlags(this StructuredBufferWriteViewOption viewOption)
        {
            switch(viewOption)
            {
                case StructuredBufferWriteViewOption.Append:
                    return UnorderedAccessViewBufferFlags.Append;
                case StructuredBufferWriteViewOption.Counter:
                    return UnorderedAccessViewBufferFlags.Counter;
                // Every other option value, unlisted ones included, yields no flag.
                default:
                    return UnorderedAccessViewBufferFlags.None;
            }
        }
    }
}
