/*
 * Three compute back ends, numbered 0 to 2 in declaration order.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum ComputeType
    {
        CUDA,
        D3D11,
        D3D12
    }
}
