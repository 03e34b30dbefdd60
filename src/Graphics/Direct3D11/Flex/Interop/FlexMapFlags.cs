/*
 * Map options; Wait is zero, so an unset value means Wait.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum FlexMapFlags
    {
        Wait = 0x0,
        DoNotWait = 0x1,
        MapDiscard = 0x2
    }
}
