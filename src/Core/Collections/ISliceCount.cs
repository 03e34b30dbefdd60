/*
 * Anything that reports a slice count as a single int.
 */
namespace SeldaVik.Core.Collections
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISliceCount
    {
        int SliceCount { get; }
    }
}
