/*
 * Callbacks for a drag-and-drop session (enter, move over, drop and leave), each given
 * DragDropStateEventArgs.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface IDragDropListener
    {
        void DragEnter(DragDropStateEventArgs args);
        void DragMove(DragDropStateEventArgs args);
        void DragDrop(DragDropStateEventArgs args);
        void DragLeave(DragDropStateEventArgs args);
    }
}
