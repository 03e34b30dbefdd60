/*
 * When generation runs: never, only if the output is missing, or always.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public enum GenerationOption
    {
        Disabled = 0, OnlyIfMissing = 1, Always = 2
    }
}
