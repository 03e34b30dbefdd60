/*
 * Holds an unmanaged pointer to struct elements together with their count. It defines no members
 * beyond storing the two.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public unsafe struct CyclicReader<T> where T : struct {
    private T* ptr;
    private int elementCount;
    public CyclicReader(T* ptr, int elementCount) {
      this.ptr = ptr;
      this.elementCount = elementCount;
    }
  }
}
