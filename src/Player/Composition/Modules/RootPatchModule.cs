/*
 * Registers RootPatch and its factory per dependency, so each factory gets the scope it is
 * resolved from, and each Create call returns a new RootPatch.
 */
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Player.Composition.Factories;

namespace SeldaVik.Player.Composition.Modules {
  [ComVisible(false)]
  public class RootPatchModule : Module {
    protected override void Load(ContainerBuilder builder) {
      builder.RegisterType<RootPatch>().InstancePerDependency();
      builder.RegisterType<RootPatchFactory>().As<IRootPatchFactory>().InstancePerDependency();
    }
  }
}
