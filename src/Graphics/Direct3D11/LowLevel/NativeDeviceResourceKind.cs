/*
 * Six shader kinds numbered 0 to 5: vertex, hull, domain, geometry, pixel, then compute.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.LowLevel
{
    [ComVisible(false)]
    public enum NativeDeviceResourceKind
    {
        VertexShader = 0,
        HullShader = 1,
        DomainShader = 2,
        GeometryShader = 3,
        PixelShader = 4,
        ComputeShader = 5,
    }
}
