/*
 * A message paired with its notification severity.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INotification
    {
        NotificationSeverity Severity { get; }
        string Message { get; }
    }
}
