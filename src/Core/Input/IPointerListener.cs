/*
 * Pointer callbacks for down, move and up, each taking PointerStateEventArgs.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IPointerListener
    {
        void PointerDown(PointerStateEventArgs args);
        void PointerMove(PointerStateEventArgs args);
        void PointerUp(PointerStateEventArgs args);
    }
}
