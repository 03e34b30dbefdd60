/*
 * Registers the player's application-level services in Autofac, all as singletons, and chooses one
 * ILogger implementation from PlayerConfiguration flags. Diagnostics logging takes priority over
 * file logging, and if neither flag is set a NullLogger is used. The application context is built
 * with whichever logger is selected, so every consumer shares one context and one logger.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Core.Application;
using SeldaVik.Core.Logging;

namespace SeldaVik.Player.Composition.Modules
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ApplicationModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// The context is created lazily on first resolve, so the ILogger registration further
			// down is already in place when this factory runs.
			builder.Register(ctx => new FlareApplicationContext(ctx.Resolve<ILogger>(),AppMode.Embedded))
				.SingleInstance()
				.As<FlareApplicationContext, API.IFlareContext>();

			builder.RegisterType<GlobalControlLayout>().SingleInstance();

			//Log
			if (PlayerConfiguration.LogDiagnostics)
				builder.RegisterType<DiagnosticsLogger>().As<ILogger>().SingleInstance();
			else if (PlayerConfiguration.LogFile)
				builder.RegisterType<FileLogger>().As<ILogger>().SingleInstance();
			else
				builder.RegisterType<NullLogger>().As<ILogger>().SingleInstance();

			builder.RegisterType<NullVersionRenamer>().As<IVersionRenamer>().SingleInstance();

			builder.RegisterType<NullSystemNotification>()
				.As<ISystemNotification>()
				.SingleInstance();
			
			// Exposing both the implemented interfaces and the concrete type means every consumer,
			// whichever it asks for, receives the same single instance.
			builder.RegisterType<SerializationService>()
				.AsImplementedInterfaces()
				.AsSelf()
				.SingleInstance();

			builder.RegisterType<ApplicationPresenter>().SingleInstance();
			
			builder.RegisterType<ApplicationQuitRequest>().SingleInstance();

		}

		private class DiagnosticsLogger : ILogger
		{
			public void Log(NotificationSeverity severity, string message)
			{
				// Severities are compared in enum order, so only messages at or above the
				// configured minimum reach the debug output.
				if (severity >= PlayerConfiguration.MinimumNotificationServerity)
					System.Diagnostics.Debug.WriteLine(String.Format("[{0}] : {1}", severity, message));
			}
		}

		private class FileLogger : ILogger
		{
			public void Log(NotificationSeverity severity, string message)
			{
				// Each call reopens and appends to app.log beside the executable, with no
				// buffering; messages below the minimum severity are dropped.
				if (severity >= PlayerConfiguration.MinimumNotificationServerity)
					File.AppendAllText
						(
							Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "app.log"),
							String.Format("[{0}] : {1}", severity, message) + Environment.NewLine
						);
			}
		}
	}
}
