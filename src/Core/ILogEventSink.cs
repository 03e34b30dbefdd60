/*
 * Receives pushed log messages along with their severity.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ILogEventSink
    {
        void Push(NotificationSeverity severity, string message);

    }
}
