/*
 * Resolves a RootPatch from the lifetime scope passed to the constructor; RootPatchModule
 * registers RootPatch per dependency, so each Create call returns a new one.
 */
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Graph.Model.Root;

namespace SeldaVik.Player.Composition.Factories {
  [ComVisible(false)]
  public class RootPatchFactory : IRootPatchFactory {
    private ILifetimeScope currentscope;
    
    public RootPatchFactory(ILifetimeScope currentscope) {
      this.currentscope = currentscope;
    }
    
    public RootPatch Create() {
      return currentscope.Resolve<RootPatch>();
    }
  }
}
