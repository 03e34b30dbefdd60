/*
 * Severity bits; Error is zero, and All sets every bit of the uint.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum ErrorSeverity : uint
    {
        Error = 0,
        Info = 1 << 0,
        Warning = 1 << 1,
        Debug = 1 << 2,

        All = ~0u
    }
}
