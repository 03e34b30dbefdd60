/*
 * Takes a key state and returns a bool from processing it as a command key.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Input
{
    [ComVisible(false)]
    public interface ICommandKeyProcessor
    {
        bool ProcessCommandKey(KeyStateEventArgs keyState);
    }
}
