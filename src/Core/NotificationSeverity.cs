/*
 * Four severities valued 0 to 3 in declared order, from Debug through Error.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum NotificationSeverity
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
