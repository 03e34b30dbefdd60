/*
 * Appends items to a backing array that doubles when full, and exposes that array so callers can
 * read it directly. Clear and the capacity methods only move the count or enlarge the array.
 */
using System;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  //--------------------------------------------------------------------------
  [ComVisible(false)]
  public sealed class AppendOnlyList<T> {
    /// <summary>
    /// The parameterless constructor starts with this size, and growth doubles it to 32, 64 and so
    /// on.
    /// </summary>
    private const int DefaultInitialCapcity = 16;
    private int count;
    private T[] internalArray;
    public AppendOnlyList(int initialCapacity) {
      if(initialCapacity < 1) {
        throw new ArgumentOutOfRangeException(nameof(initialCapacity), "initial capacity must be at least 1");
      }
      this.internalArray = new T[initialCapacity];
    }
    public AppendOnlyList() : this(DefaultInitialCapcity) {
    }
    public int Count {
      get { return this.count; }
    }
    /// <summary>
    /// The live backing array can be longer than Count. It is replaced when the list grows, so a
    /// reference held from before a later Add no longer sees new items.
    /// </summary>
    public T[] InternalArray {
      get { return this.internalArray; }
    }
    /// <summary>
    /// The index goes straight into the backing array, so the accepted range is its Length, not
    /// Count.
    /// </summary>
    public T this[int index] {
      get {
        return this.internalArray[index];
      }
      set {
        this.internalArray[index] = value;
      }
    }
    public void Add(T item) {
      if(this.count == this.internalArray.Length) {
        this.CheckCapacity(this.count + 1);
      }
      this.internalArray[this.count++] = item;
    }
    public void AddRange(T[] items, int startOffset, int elementCount) {
      if(elementCount < 0) {
        throw new ArgumentOutOfRangeException(nameof(elementCount), "must be greater or equal than 0");
      } else if(startOffset + elementCount > items.Length) {
        throw new ArgumentOutOfRangeException(nameof(elementCount), "element count must be lower than array size");
      }
      // The array grows once for the whole range before any copying. For example, 14 of 16 slots
      // used plus 5 items needs 19, so the array becomes 32.
      if((this.count + elementCount) > this.internalArray.Length) {
        this.CheckCapacity(this.count + elementCount);
      }
      for(int i = 0; i < elementCount; i++) {
        this.internalArray[this.count++] = items[i + startOffset];
      }
    }
    public void AddRange(T[] items) {
      this.AddRange(items, 0, items.Length);
    }
    /// <summary>
    /// Only the count is reset. The array keeps its size and its old elements until they are
    /// overwritten.
    /// </summary>
    public void Clear() {
      this.count = 0;
    }
    /// <summary>
    /// This can only enlarge the array: a size at or below the current length changes nothing.
    /// </summary>
    public void SetCapacity(int newSize) {
      this.CheckCapacity(newSize);
    }
    private void CheckCapacity(int newSize) {
      if(newSize < 1) {
        throw new ArgumentOutOfRangeException(nameof(newSize), "size must be at least 1");
      }
      var currentsize = internalArray.Length;
      // Doubling repeats until the request fits, so a 16-slot array asked for 40 becomes 64.
      while(newSize > currentsize) {
        currentsize *= 2;
      }
      if(currentsize != this.internalArray.Length) {
        var newArray = new T[currentsize];
        Array.Copy(this.internalArray, newArray, this.count);
        this.internalArray = newArray;
      }
    }
  }
}
