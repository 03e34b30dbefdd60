/*
 * Channel indices fixed explicitly from 0 to 3 in RGBA order.
 */
namespace SeldaVik.Core.Graphics
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum ColorChannel
    {
        Red = 0,
        Green = 1,
        Blue = 2,
        Alpha = 3,
    }
}
