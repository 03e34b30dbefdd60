/*
 * Mouse button ids, where None is 0 and Left, Middle and Right are 1 to 3.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public enum MouseButton
    {
        None = 0,
        Left = 1,
        Middle = 2,
        Right = 3,
    }
}
