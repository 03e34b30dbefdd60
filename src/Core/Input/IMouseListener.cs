/*
 * Mouse callbacks for button down, movement, button up and click, each receiving
 * MouseStateEventArgs.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IMouseListener
    {
        void MouseDown(MouseStateEventArgs args);
        void MouseMove(MouseStateEventArgs args);
        void MouseUp(MouseStateEventArgs args);
        void MouseClick(MouseStateEventArgs args);
    }
}
