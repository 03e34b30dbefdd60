/*
 * Lets an evaluator prepare, then report for each input object whether it is lazy and whether it
 * needs an update.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface ILazyEvaluator
    {
        void PreEvaluate();

        bool IsLazy(object inputObject);

        bool NeedsUpdate(object inputObject);
    }
}
