/*
 * Observer notified when an object of type T is created or deleted.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Lifetime
{
    [ComVisible(false)]
    public interface IObjectLifetimeObserver<T>
    {
        void OnCreated(T obj);
        void OnDeleted(T obj);
    }
}
