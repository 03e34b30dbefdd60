/*
 * Tracks whether a value has changed since the last SaveValue call.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IChangedChecker
    {
        bool IsChanged { get; }
        void SaveValue();
    }
}
