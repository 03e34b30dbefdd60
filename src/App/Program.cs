/*
 * Starts the player. It appends the lib folder beside the executable to this process's PATH and
 * prepares a loader for assemblies embedded under the root namespace. It then loads and times
 * those assemblies, fixes the player configuration, and runs FlareApplication with AppModule. The
 * STA thread attribute and visual-style calls set up Windows Forms before anything else runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Player.BootStrap;
using SeldaVik.Player.Composition;
using SeldaVik.App.Bootstrapper;

namespace SeldaVik.App
{
    static class Program
    {
        const string RootNamespace = "SeldaVik.Player";

        static FlareApplication application;
        static EmbeddedAssemblyLoader assemblyLoader;

        [STAThread]
        static void Main()
        {
            // Set the current path to the location including lib
            var executingDir = Path.GetDirectoryName(Application.ExecutablePath);
            var path = Environment.GetEnvironmentVariable("Path", EnvironmentVariableTarget.Process);
            var libDir = Path.Combine(executingDir, "lib");
            // With the executable in C:\App, ";C:\App\lib\" is appended. The change uses process
            // scope only, so DLL searches that walk PATH also look in lib without touching the
            // user or system environment.
            path = path + ";" + libDir + @"\";
            assemblyLoader = new EmbeddedAssemblyLoader(RootNamespace);
            Environment.SetEnvironmentVariable("Path", path, EnvironmentVariableTarget.Process);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Start();
        }

        static void Start()
        {
            Stopwatch timer = Stopwatch.StartNew();
            
            // The timer covers only the embedded assembly load and is stopped before
            // configuration.
            assemblyLoader.LoadEmbeddedAssemblies(System.Reflection.Assembly.GetExecutingAssembly());
            timer.Stop();

            // These static settings are assigned before FlareApplication is created and run.
            PlayerConfiguration.UseDebugDevice = false;
            PlayerConfiguration.AssemblyMerged = true;
            PlayerConfiguration.LogDiagnostics = true;
            PlayerConfiguration.LogFile = false;
            PlayerConfiguration.MinimumNotificationServerity = NotificationSeverity.Warning;
            PlayerConfiguration.HideCursor = true;
            PlayerConfiguration.AutoQuit = false;
            PlayerConfiguration.AutoQuitTime = 10;
            PlayerConfiguration.ShowNodeCreationTimings = false;
            PlayerConfiguration.ShowPatchDeserializationTimings = false;
            PlayerConfiguration.PrewarmPatches = true;
            PlayerConfiguration.EnableSlashScreen = true;
            PlayerConfiguration.SplashScreenFadeTime = 3.0f;
            PlayerConfiguration.QuitOnEscape = true;
            PlayerConfiguration.IsMaximized = true;

            // The measured load time in milliseconds and AppModule, as the extra container module,
            // are handed to the application.
            application = new FlareApplication(RootNamespace, timer.Elapsed.TotalMilliseconds, new Module[] { new AppModule() });
            application.Run();
        }
    }
}
