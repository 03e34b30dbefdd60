/*
 * Hands out long handles into a pool of struct slots and reuses freed handles from a stack. The
 * constructor sets up the pool, and the by-ref AllocateHandle overload of this partial class does
 * the allocating.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public sealed partial class GrowableHandleAllocator<TData> where TData : struct {
    private TData[] handleArray;
    private Stack<long> freeHandles;
    private bool[] allocatedHandleState;
    private object syncRoot = new object();
    public GrowableHandleAllocator(int initialCapacity) {
      if(initialCapacity <= 0) {
        throw new ArgumentOutOfRangeException(nameof(initialCapacity), "must be greater than zero");
      }
      this.handleArray = new TData[initialCapacity];
      this.allocatedHandleState = new bool[initialCapacity];
      this.freeHandles = new Stack<long>(initialCapacity);
      // Handles are pushed from the highest index down so that handle 0 sits on top and is handed
      // out first.
      for(long i = initialCapacity - 1; i >= 0; --i) {
        this.freeHandles.Push(i);
      }
    }
    public int Capacity {
      get { return this.handleArray.Length; }
    }
    public long AllocateHandle(TData data) {
      return AllocateHandle(ref data);
    }
  }
}
