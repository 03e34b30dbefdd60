/*
 * Gathers IDisposable objects from any thread and disposes them in the order pushed when Flush is
 * called. Push and Flush share one lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace SeldaVik.Core.Collections {
  [ComVisible(false)]
  public sealed class DisposeQueue {
    private object syncRoot = new object();
    private Queue<IDisposable> disposeQueue = new Queue<IDisposable>();
    //---------------------------------------------------------------------------
    public void Push(IDisposable disposable) {
      if(disposable == null) {
        throw new ArgumentNullException(nameof(disposable));
      }
      lock(this.syncRoot) {
        this.disposeQueue.Enqueue(disposable);
      }
    }
    //---------------------------------------------------------------------------
    public void Flush() {
      // The lock stays held during every Dispose, so pushes wait. If a Dispose throws, that object
      // has already been dequeued and the rest stay queued.
      lock(this.syncRoot) {
        while(this.disposeQueue.Count > 0) {
          this.disposeQueue.Dequeue().Dispose();
        }
      }
    }
  }
}
