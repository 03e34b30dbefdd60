/*
 * Accepts an undo-redo stack to record its changes on.
 */
using SeldaVik.Core.Commands;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IUndoable
    {
        void AttachStack(UndoRedoStack undoStack);
    }
}
