/*
 * Appends into a fixed array supplied by the caller, tracking the next free slot from an optional
 * starting counter.
 */
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public struct ArrayAppender<T> {
    private T[] data;
    private int internalCounter;
    public int ElementCount {
      get { return internalCounter; }
    }
    public ArrayAppender(T[] data, int initialCounter = 0) {
      this.data = data;
      this.internalCounter = initialCounter;
    }
    /// <summary>
    /// Returns false and writes nothing once the array is full. Copies of this struct keep separate
    /// counters over the same array.
    /// </summary>
    public bool Append(ref T element) {
      if(internalCounter < this.data.Length) {
        this.data[internalCounter++] = element;
        return true;
      } else {
        return false;
      }
    }
  }
}
