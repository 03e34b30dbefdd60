/*
 * A single callback that receives mouse wheel state events.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IMouseWheelListener
    {
        void MouseWheel(MouseWheelStateEventArgs args);
    }
}
