/*
 * Two buffer locations: Host is 0, and Device is 1.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum BufferType
    {
        Host,
        Device
    }
}
