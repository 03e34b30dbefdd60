/*
 * Reference counter that starts at one and runs the dispose action when Dispose brings the count
 * to exactly zero; each AddRef is paired with one Dispose.
 */
using System;
using System.Threading;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DisposableRefCounter : IDisposable
    {
        public DisposableRefCounter(Action disposeAction)
        {
            this.disposeAction = disposeAction;
            isDisposed = false;
            refCount = 1;
        }

        public void AddRef()
        {
            // Once the action has run, AddRef is refused.
            if (isDisposed) 
            {
                throw new ObjectDisposedException("refCounter");
            }
            Interlocked.Increment(ref refCount);
        }

        public void Dispose()
        {
            // Interlocked keeps the count consistent across threads; only the call that reaches
            // zero runs the action, and further calls take the count below zero without running it
            // again.
            if (Interlocked.Decrement(ref refCount) == 0) 
            {
                isDisposed = true;
                disposeAction();
            }
        }

        private Action disposeAction;
        private int refCount;
        private bool isDisposed;
    }
}
