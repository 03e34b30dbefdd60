/*
 * Mouse event kind, numbered 0 to 2: down, move or up.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public enum MouseEventType
    {
        Down = 0,
        Move = 1,
        Up = 2,
    }
}
