/*
 * Holds process-wide startup switches as mutable static fields. FlareApplication,
 * PackageProjectLoader and SplashScreenDrawer read some of them when their code runs, so a value
 * changed after its reader has run has no effect there.
 */
using SeldaVik.Core;

namespace SeldaVik.Player.Composition
{
    public static class PlayerConfiguration
    {
        public static bool IsMaximized = true;
        public static bool UseDebugDevice = false;
        public static bool AssemblyMerged = false;
        public static bool LogDiagnostics = true;
        public static bool LogFile = true;
        public static NotificationSeverity MinimumNotificationServerity = NotificationSeverity.Info;
        public static bool HideCursor = false;
        public static bool PrewarmPatches = true;
        public static bool QuitOnEscape = true;
        public static bool AutoStartTimeline = true;
        public static bool AutoQuit = false;
        public static int AutoQuitTime = 350;
        public static bool ShowNodeCreationTimings = false;
        public static bool ShowPatchDeserializationTimings = false;
        /// <summary>
        /// Off by default, so the FlareApplication constructor creates no splash window or drawer
        /// unless this is set.
        /// </summary>
        public static bool EnableSlashScreen = false;
        /// <summary>
        /// Compared against elapsed seconds in SplashScreenDrawer, so the default fade lasts one
        /// second.
        /// </summary>
        public static float SplashScreenFadeTime = 1f;
    }
}
