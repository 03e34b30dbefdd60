/*
 * Log sink that writes each pushed message and the name of its severity through Debug.WriteLine,
 * which only emits in builds with DEBUG defined.
 */
using System;
using System.Diagnostics;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class DiagnosticsLogEventSink : ILogEventSink
    {
        public void Push(NotificationSeverity severity, string message)
        {
            Debug.WriteLine(String.Format("Logging {0} at severity {1}", message, Enum.GetName(typeof(NotificationSeverity), severity)));
        }
    }
}
