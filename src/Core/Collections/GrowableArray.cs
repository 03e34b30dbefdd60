/*
 * Keeps a logical length over a backing array, and fills the array by copying or through a
 * caller's callback. The array grows to exactly the requested length and never shrinks.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public sealed class GrowableArray<T> {
    private T[] data;
    private int length;
    /// <summary>
    /// The argument sets the starting capacity, while the logical length starts at 0.
    /// </summary>
    public GrowableArray(int length) {
      this.data = new T[length];
      this.length = 0;
    }
    public T[] Data {
      get { return this.data; }
    }
    public int Length {
      get { return this.length; }
      set {
        this.length = value;
        if(this.length > this.data.Length) {
          Array.Resize(ref this.data, this.length);
        }
      }
    }
    public void Copy(T[] source, int length) {
      this.Length = length;
      Array.Copy(source, this.data, length);
    }
    /// <summary>
    /// The callback receives the whole backing array, which can be longer than Length.
    /// </summary>
    public void CopyDelegate(Func<int> getLengthFunc, Action<T[]> copyAction) {
      this.Length = getLengthFunc();
      copyAction(this.data);
    }
  }
}
