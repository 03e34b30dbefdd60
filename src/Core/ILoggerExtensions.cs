/*
 * Adds two ILogger helpers. One runs string.Format before logging at the given severity. The other
 * logs only an exception's Message, at Error severity.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core
{
    [ComVisible( false )]
    public static class ILoggerExtensions
    {
        public static void LogFormat(this ILogger logger , NotificationSeverity severity , string format , params object[] args)
        {
            logger.Log(severity , string.Format(format , args));
        }

        public static void LogExceptionMessage(this ILogger logger , Exception ex)
        {
            logger.Log(NotificationSeverity.Error , ex.Message);
        }
    }
}
