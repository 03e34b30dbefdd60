/*
 * Batch helpers over IChangedChecker inputs: AnyChanged reads IsChanged, and SaveAll calls
 * SaveValue on every input in argument order.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core
{
    [ComVisible(false)]
    public static class ChangedCheckerUtlities
    {
        public static bool AnyChanged(params IChangedChecker[] inputs)
        {
            for (int i = 0; i < inputs.Length; ++i)
            {
                // Returns at the first changed input, so later inputs are not read; an empty array
                // gives false.
                if (inputs[i].IsChanged)
                    return true;
            }
            return false;
        }

        public static void SaveAll(params IChangedChecker[] inputs)
        {
            for (int i = 0; i < inputs.Length; ++i)
            {
                inputs[i].SaveValue();
            }
        }
    }
}
