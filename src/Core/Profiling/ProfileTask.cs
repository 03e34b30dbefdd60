/*
 * Times a named task with a stopwatch that starts at construction, and writes begin and completion
 * lines at Info severity through an ILogger. A caller creates the task, calls LogBegin, keeps the
 * returned value and later calls LogEnd on it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using SeldaVik.Core.Logging;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Profiling
{
    [ComVisible(false)]
    public struct ProfileTask
    {
        public string Name;
        /// <summary>
        /// Stopwatch is a reference type, so copies of this struct, such as the one LogEnd
        /// receives, stop and read the same timer.
        /// </summary>
        private Stopwatch stopWatch;

        public ProfileTask(string name)
        {
            Name = name;
            stopWatch = Stopwatch.StartNew();
        }

        public void End()
        {
            stopWatch.Stop();
        }

        public TimeSpan Elapsed { get { return stopWatch.Elapsed; } }
        public string BeginString { get { return Name + " - begin"; } }
        /// <summary>
        /// Elapsed is read after End in LogEnd, so the reported milliseconds no longer change
        /// between calls.
        /// </summary>
        public string EndString { get { return Name + " - completed in : " + Elapsed.TotalMilliseconds.ToString() + " ms "; } }
    }

    [ComVisible(false)]
    public static class ProfileTaskExtensions
    {
        public static ProfileTask LogBegin(this ProfileTask task, ILogger logger)
        {
            logger.Log(NotificationSeverity.Info, task.BeginString);
            return task;
        }

        public static void LogEnd(this ProfileTask task, ILogger logger)
        {
            task.End();
            logger.Log(NotificationSeverity.Info, task.EndString);
        }
    }
}
