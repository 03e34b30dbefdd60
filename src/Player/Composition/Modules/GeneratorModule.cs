/*
 * Scans AssemblyLister's assemblies for concrete IFriendlyDefaultProvider classes and registers
 * each as a singleton under its own type and the interface, so a dependency on IEnumerable of that
 * interface receives all of them. The factory is a singleton, while the operator and loop
 * generators are created new for each dependency.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Graph;
using System.Linq;

namespace SeldaVik.Player.Composition.Modules {
	public class GeneratorModule : Module {
		AssemblyLister lister;
		public GeneratorModule(AssemblyLister lister) {
			this.lister = lister;
		}
		protected override void Load(ContainerBuilder builder) {
			builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
				.Where(t => typeof(IFriendlyDefaultProvider).IsAssignableFrom(t) && t.IsConcreteClass())
				.AsSelf()
				.As<IFriendlyDefaultProvider>()
				.SingleInstance();

			builder.RegisterType<FriendlyDefaultFactory>()
				.SingleInstance();

			builder.RegisterType<MethodOperatorGenerator>()
				.InstancePerDependency();

			builder.RegisterType<MethodLoopGenerator>()
				.InstancePerDependency();

		}
	}
}
