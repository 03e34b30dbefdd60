/*
 * Adapts a comparison function to IComparer so a lambda can be passed to sorting and
 * ordered-collection APIs. A null function is rejected at construction, so Compare never checks
 * for it.
 */
namespace SeldaVik.Core.Collections {
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;
  [ComVisible(false)]
  public sealed class DelegateComparer<TItem> : IComparer<TItem> {
    private readonly Func<TItem, TItem, int> compareFunc;
    public DelegateComparer(Func<TItem, TItem, int> compareFunc) {
      if(compareFunc == null) {
        throw new ArgumentNullException(nameof(compareFunc));
      }
      this.compareFunc = compareFunc;
    }
    public int Compare(TItem x, TItem y) {
      return this.compareFunc(x, y);
    }
  }
}
