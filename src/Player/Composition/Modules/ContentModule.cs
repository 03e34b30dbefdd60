/*
 * Scans the assemblies supplied by the AssemblyLister for concrete IContentItemLoader classes and
 * registers each one as a singleton under itself and its interfaces. Each loader logs its type at
 * Info level when it is first activated. ContentLibrary and ContentLoader are registered alongside
 * as singletons.
 */
using System.Linq;
using Autofac;
using Module = Autofac.Module;
using SeldaVik.Core;
using SeldaVik.Core.Library;
using System.Reflection;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Player.Composition.Modules
{

	[System.Runtime.InteropServices.ComVisible(false)]
	public class ContentModule : Module
	{
		private readonly AssemblyLister lister;

		public ContentModule(AssemblyLister lister)
		{
			this.lister = lister;
		}

		protected override void Load(ContainerBuilder builder)
		{
			// Interfaces and abstract classes are filtered out because Autofac cannot instantiate
			// them.
			builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
				.Where(t => typeof (IContentItemLoader).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
				.AsSelf()
				.AsImplementedInterfaces()
				.OnActivated(ctx =>
				{
					// The logger is resolved from the activation context, so it comes from the
					// same container as the loader.
					var log = ctx.Context.Resolve<ILogger>();
					log.Log(NotificationSeverity.Info,
						string.Format("Activated Content Loader : {0}", ctx.Instance.GetType().ToString()));
				})
				.SingleInstance();


			builder.RegisterType<ContentLibrary>().SingleInstance();
			builder.RegisterType<ContentLoader>().SingleInstance();
		}
	}
}
