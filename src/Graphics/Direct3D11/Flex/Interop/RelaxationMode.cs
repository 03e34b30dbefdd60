/*
 * Two relaxation modes; Global is 0 and so is the default value.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum RelaxationMode
    {
        Global,
        Local
    }
}
