/*
 * Callback signature that receives a severity, a message, the source file name and a line number.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public delegate void FlexErrorDelegate(ErrorSeverity type, string msg, string file, int line);

}
