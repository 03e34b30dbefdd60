/*
 * Minimum and maximum of type T, each with a flag saying whether that bound applies.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ILimit<T>
    {
        T MinimumValue { get; }
        T MaximumValue { get; }

        bool IsMinimumBounded { get; }
        bool IsMaximumBounded { get; }
    }
}
