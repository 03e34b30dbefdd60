/*
 * Produces RootPatch objects by resolving them from the injected scope. RootPatchModule registers
 * RootPatch per dependency, so each Create returns a new one.
 */
using Autofac;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.Composition;

namespace SeldaVik.Player.Composition.Factories {
	public class RootPatchFactory : IRootPatchFactory {
		ILifetimeScope currentscope;

		public RootPatchFactory(ILifetimeScope currentscope) {
			this.currentscope = currentscope;
		}

		public RootPatch Create() {
			return currentscope.Resolve<RootPatch>();
		}
	}
}
