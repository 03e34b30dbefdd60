/*
 * Adds or removes notifications, each one paired with its source object.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Logging
{
    [ComVisible(false)]
    public interface ISystemNotification
    {
        void AddNotification(object source, INotification notification);
        void RemoveNotification(object source, INotification notification);
    }
}
