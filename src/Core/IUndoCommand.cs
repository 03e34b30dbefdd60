/*
 * A command that can also be undone.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IUndoCommand : ICommand
    {
        void Undo(); 
    }
}
