using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [FunctionLibrary("Generics")]
    [ComVisible(false)]
    public static class Static
    {
        /// <summary>
        /// Outputs the input as a constant value
        /// </summary>
        /// <param name="input">Input</param>
        /// <param name="output">The same value as the input</param>
        [Operator]
        [Metadata("flt.library.base.generics.static", "Constant", "Generic",
            Author = "Seldavik",
            Help = "Performs a comparison between two elements")]
        public static void StaticValue<TItem>(TItem input, out TItem output)
        {
            // The output is the input unchanged; for reference types it is the same object, not a
            // copy.
            output = input;
        }
    }
}
