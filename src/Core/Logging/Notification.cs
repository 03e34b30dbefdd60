/*
 * Holds a severity and a message text, set once in the constructor and exposed through read-only
 * properties.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Logging
{
    [ComVisible(false)]
    public sealed class Notification : INotification
    {
        readonly NotificationSeverity severity;
        readonly string message;

        public NotificationSeverity Severity { get { return severity; } }
        public string Message { get { return message; } }

        public Notification(NotificationSeverity severity, string message) 
        {
            this.severity = severity;
            // The message is stored as given; a null message is not rejected here.
            this.message = message;
        }
    }
}
