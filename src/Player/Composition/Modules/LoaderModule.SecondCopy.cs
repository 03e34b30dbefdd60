/*
 * LoaderModule registers conversion and node-creation services and auto-registers application
 * services found in AssemblyLister's assemblies. RootPatchModule registers RootPatch and its
 * factory. Each concrete class marked with ApplicationServiceAttribute becomes a singleton exposed
 * as itself and as its interfaces. Each one logs its attribute Name the first time it is
 * activated.
 */
using Autofac;
using Autofac.Core;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Services;
using SeldaVik.Player.Composition.Factories;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;
using System.Linq;
using System.Reflection;

namespace SeldaVik.Player.Composition.Modules {
	public class LoaderModule : Module {
		AssemblyLister lister;

		public LoaderModule(AssemblyLister lister) {
			this.lister = lister;
		}
		protected override void Load(ContainerBuilder builder) {

			builder.RegisterType<StringParameterConverter>()
				.SingleInstance();
			// No lifetime is set, so each resolve gets a new NodeInstanceFactory bound to the
			// lifetime scope that resolves it.
			builder.RegisterType<NodeInstanceFactory>()
				.As<INodeInstanceProvider>();

			builder.RegisterType<TypeConverterRegistry>()
				.SingleInstance();

			// Every concrete ITypeConverterFactory is registered under the interface, so a
			// collection dependency receives them all.
			builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
				.Where(t => typeof(SeldaVik.Core.ITypeConverterFactory).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
				.As<SeldaVik.Core.ITypeConverterFactory>();

			builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
				.Where(t => t.IsConcreteClass() && t.HasAttribute<ApplicationServiceAttribute>())
				.AsImplementedInterfaces()
				.AsSelf()
				.SingleInstance()
				.OnActivated(ctx => {
					// The attribute is read from the runtime type, which the Where filter above
					// has already required to carry it.
					var descr = (ApplicationServiceAttribute)ctx.Instance.GetType().GetCustomAttribute(typeof(ApplicationServiceAttribute));
					var logger = ctx.Context.Resolve<ILogger>();
					logger.Log(NotificationSeverity.Info, $"Started Service : {descr.Name}");
				});
		}


	}

	public class RootPatchModule : Module {
		protected override void Load(ContainerBuilder builder) {
			builder.RegisterType<Graph.Model.Root.RootPatch>()
				.InstancePerDependency();

			builder.RegisterType<RootPatchFactory>()
				.As<Graph.Model.Root.IRootPatchFactory>()
				.InstancePerDependency();
		}
	}
}
