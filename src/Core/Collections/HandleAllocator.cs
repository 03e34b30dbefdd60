/*
 * Allocates integer handles below a fixed capacity as a sparse set. lookupArray maps a handle to
 * its dense slot or to InvalidHandle. The first ElementCount entries of denseArray list the live
 * handles, and the rest hold the free ones.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public class HandleAllocator {
    public const int InvalidHandle = -1;
    private int[] lookupArray;
    private int[] denseArray;
    private int capacity;
    private int elementCount;
    public HandleAllocator(int capacity = 4096) {
      if(capacity <= 0) {
        throw new ArgumentOutOfRangeException(nameof(capacity), "must be greater than 0");
      }
      this.capacity = capacity;
      this.lookupArray = new int[capacity];
      this.denseArray = new int[capacity];
      for(int i = 0; i < capacity; ++i) {
        this.lookupArray[i] = InvalidHandle;
        this.denseArray[i] = i;
      }
    }
    public int ElementCount {
      get { return this.elementCount; }
    }
    public int[] DenseArray {
      get { return this.denseArray; }
    }
    /// <summary>
    /// Returns InvalidHandle when full instead of throwing. Otherwise it takes the free handle
    /// stored just past the live ones.
    /// </summary>
    public int Create() {
      if(this.elementCount < this.capacity) {
        int iDense = this.elementCount++;
        int iSparse = this.denseArray[iDense];
        this.lookupArray[iSparse] = iDense;
        return iSparse;
      } else {
        return InvalidHandle;
      }
    }
    public void Remove(int handle) {
      if(handle < 0 || handle >= this.capacity) {
        throw new ArgumentOutOfRangeException(nameof(handle), "must be between 0 and capacity");
      }
      var iDense = this.lookupArray[handle];
      if(iDense == InvalidHandle) {
        throw new InvalidOperationException("this handle is not valid");
      }
      // The removed handle swaps places with the last live one. With capacity 4, after creating 0,
      // 1 and 2, Remove(0) leaves denseArray as {2,1,0,3}. Handles 2 and 1 stay live, and the next
      // Create returns 0.
      --this.elementCount;
      var iSparseLast = this.denseArray[this.elementCount];
      this.denseArray[this.elementCount] = handle;
      this.lookupArray[iSparseLast] = iDense;
      this.denseArray[iDense] = iSparseLast;
      this.lookupArray[handle] = InvalidHandle;
    }
  }
}
