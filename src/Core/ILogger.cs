/*
 * Logs a message at a given notification severity.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ILogger
    {
        void Log(NotificationSeverity severity, string message);
    }
}
