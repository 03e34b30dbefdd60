/*
 * Allocates integer ids from a stack of free ones, starting with the lowest. It tracks which ids
 * are taken so that a second Remove of the same id is rejected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public class IdAllocator {
    public const int InvalidHandle = -1;
    private Stack<int> available;
    private bool[] slotStatus;
    public IdAllocator(int capacity = 4096) {
      this.available = new Stack<int>(capacity);
      this.slotStatus = new bool[capacity];
      for(int i = 0; i < this.slotStatus.Length; ++i) {
        this.slotStatus[i] = false;
      }
      for(int i = capacity - 1; i >= 0; --i) {
        this.available.Push(i);
      }
    }
    public int Available { get { return this.available.Count; } }
    /// <summary>
    /// Returns -1 instead of throwing when every id is in use. Freed ids come back out with the
    /// last one freed first.
    /// </summary>
    public int Create() {
      if(this.available.Count > 0) {
        int id = this.available.Pop();
        this.slotStatus[id] = true;
        return id;
      } else {
        return -1;
      }
    }
    /// <summary>
    /// A handle outside 0 to capacity-1 fails on the array index before this check runs.
    /// </summary>
    public void Remove(int handle) {
      if(this.slotStatus[handle]) {
        this.available.Push(handle);
        this.slotStatus[handle] = false;
      } else {
        throw new InvalidOperationException("handle was already unavailable");
      }
    }
  }
}
