/*
 * A runnable command that also reports whether it can execute.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ICommand
    {
        void Execute();
        bool CanExecute { get; }
    }
}
