/*
 * Provides helpers for arrays: an equality test for value-type arrays that ignores order, and a
 * fill that sets every slot to one value.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public static class ArrayExtentionMethods {
    /// <summary>
    /// Null and empty count as equal. Otherwise the lengths must match and each element of array1
    /// must occur somewhere in array2. Repeats are not counted, so {1,1,2} against {1,2,2} returns
    /// true.
    /// </summary>
    public static bool CompareUnordered<T>(this T[] array1, T[] array2) where T : struct {
      var bNull1 = (array1 == null || array1.Length == 0);
      var bNull2 = (array2 == null || array2.Length == 0);
      if(bNull1 && bNull2) {
        return true;
      }
      if(bNull1 != bNull2) {
        return false;
      }
      if(array1.Length != array2.Length) {
        return false;
      }
      for(int i = 0; i < array1.Length; i++) {
        bool foundEqual = false;
        var value1 = array1[i];
        for(int j = 0; j < array2.Length; j++) {
          if(value1.Equals(array2[j])) {
            foundEqual = true;
          }
        }
        if(!foundEqual) {
          return false;
        }
      }
      return true;
    }
    public static void Fill<T>(this T[] array, T value) {
      for(int i = 0; i < array.Length; ++i) {
        array[i] = value;
      }
    }
  }
}
