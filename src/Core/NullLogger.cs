namespace SeldaVik.Core
{
    /// <summary>
    /// ILogger implementation that throws away all messages logged.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class NullLogger : ILogger
    {
        /// <summary>
        /// Log a message at a severity (no-op)
        /// </summary>
        public void Log(NotificationSeverity severity, string message)
        {
            // Nothing is logged.
        }
    }
}
