/*
 * Computes Bernstein polynomial weights for a degree and parameter t. ComputeBasis gets row n of
 * Pascal's triangle from GetBinomial, then multiplies each coefficient by a power of 1-t and a
 * power of t.
 */
using System;

namespace SeldaVik.Core.Maths
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class BernsteinBasis
    {
        /// <summary>
        /// Returns the degree+1 weights C(n,i)(1-t)^(n-i)t^i, which sum to 1. Degree 2 at t = 0.5
        /// gives 0.25, 0.5, 0.25.
        /// </summary>
        public static float[] ComputeBasis(int degree, float t){
            float[] basis = new float[degree+1];
            int[] binoms = GetBinomial(degree);
            float invT = 1.0f - t;
            for (int i = 0; i < degree+1; i++){
                // Math.Pow runs in double before narrowing to float. At t = 0, Pow(0, 0) is 1, so
                // basis[0] is 1 and the rest are 0.
                double b = binoms[i] * Math.Pow(invT, degree - i) * Math.Pow(t, i);
                basis[i] = (float)b;
            }
            return basis;
        }
        /// <summary>
        /// Builds Pascal's triangle row by row. Entries exceed int past degree 33.
        /// </summary>
        private static int[] GetBinomial(int degree){
            int[] result = new int[1];
            result[0] = 1;
            // For degree 0 the loop is skipped and the row stays {1}.
            for (int i = 1; i < degree + 1; i++){
                int[] tresult = new int[result.Length + 1];
                // The new row is one longer, with 1 at both ends and each inner entry the sum of
                // two neighbours above, so row 1,2,1 becomes 1,3,3,1.
                for (int j = 0; j < result.Length + 1; j++){
                    if (j == 0)
                        tresult[j] = 1;
                    else if (j == result.Length)
                        tresult[j] = 1;
                    else
                        tresult[j] = result[j - 1] + result[j];
                }
                result = tresult;
            }
            return result;
        }
    }
}
