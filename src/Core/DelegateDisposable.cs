/*
 * Runs a supplied action the first time Dispose is called and ignores later calls.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DelegateDisposable : IDisposable
    {
        public DelegateDisposable(Action disposeAction)
        {
            if (disposeAction == null) 
            {
                throw new ArgumentNullException("disposeAction");
            }
            this.disposeAction = disposeAction;
        }

        public void Dispose()
        {
            // The lock makes concurrent Dispose calls run the action at most once; isDisposed is
            // set only after the action returns, so if the action throws, the next Dispose runs it
            // again.
            lock (syncRoot)
            {
                if (!isDisposed)
                {
                    disposeAction();
                    isDisposed = true;
                }
            }
        }

        private readonly Action disposeAction;
        private bool isDisposed;
        object syncRoot = new object();
    }
}
