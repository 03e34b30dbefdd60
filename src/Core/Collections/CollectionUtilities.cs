/*
 * Turns per-group counts into start offsets with an exclusive prefix sum.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public static class CollectionUtilities {
    /// <summary>
    /// Counts {3,0,2} give offsets {0,3,3} and a return value of 5. startOffset must be at least as
    /// long as elementCount.
    /// </summary>
    public static int PrefixSum(int[] elementCount, int[] startOffset) {
      int sum = 0;
      for(int i = 0; i < elementCount.Length; ++i) {
        startOffset[i] = sum;
        sum += elementCount[i];
      }
      return sum;
    }
  }
}
