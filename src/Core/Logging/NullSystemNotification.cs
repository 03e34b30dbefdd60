/*
 * Implements ISystemNotification with empty add and remove methods, so any notification passed in
 * is discarded.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Logging
{
    [ComVisible(false)]
    public sealed class NullSystemNotification : ISystemNotification
    {
        public void AddNotification(object source, INotification notification) { }
        public void RemoveNotification(object source, INotification notification) { }
    }
}
