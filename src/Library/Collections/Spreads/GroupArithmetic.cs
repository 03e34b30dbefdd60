/*
 * Variadic float operators that fold their inputs from left to right.
 */
using System.Runtime.InteropServices;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Spreads
{
    [FunctionLibrary("GroupArithmetic"), ComVisible(false)]
    public static class GroupArithmetic
    {
        /// <summary>
        /// Subtracts every further input from the first; no input gives 0.
        /// </summary>
        [Metadata("flt.library.operators.params.subtract", "-", "Value", SubCategory = "Params", Author = "Seldavik", Help = "Subtracts all inputs from the first one")]
        [Operator(false), Slicewise(false)]
        public static float SubtractValue(params float[] inputs)
        {
            // Example: inputs (10, 3, 2) give 10 - 3 - 2 = 5, and a single input is returned
            // unchanged.
            if (inputs.Length == 0)
            {
                return 0.0f;
            }

            float result = inputs[0];
            for (int i = 1; i < inputs.Length; i++)
            {
                // Each later input is subtracted from the running result, so their order does not
                // change the value apart from float rounding.
                result -= inputs[i];
            }
            return result;
        }

        /// <summary>
        /// Multiplies all inputs; no input gives 1.
        /// </summary>
        [Metadata("flt.library.operators.params.multiply", "*", "Value", SubCategory = "Params", Author = "Seldavik", Help = "Multiplies all inputs")]
        [Operator(false), Slicewise(false)]
        public static float MultiplyValue(params float[] inputs)
        {
            // The empty product is 1, so no inputs give 1, and inputs (2, 3, 4) give 24.
            float result = 1.0f;
            for (int i = 0; i < inputs.Length; i++)
            {
                result *= inputs[i];
            }
            return result;
        }
    }
}
