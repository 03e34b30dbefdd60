/*
 * Adds a disposable to a group and returns it, so creating and registering happen in one
 * expression.
 */
namespace SeldaVik.Core.Lifetime {
  using System;
  using System.Runtime.InteropServices;
  [ComVisible(false)]
  public static class DisposableGroupExtensions {
    public static TDisposable AddToDisposableGroup<TDisposable>(this TDisposable disposable, DisposableGroup group) where TDisposable : IDisposable {
      group.Add(disposable);
      return disposable;
    }
  }
}
