/*
 * Registers each type in the listed assemblies that implements IFriendlyDefaultProvider and passes
 * IsConcreteClass as a container-wide singleton, exposed both as itself and as the interface. It
 * also registers a single FriendlyDefaultFactory. The two method generators get a fresh instance
 * each time they are resolved.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Player.Composition.Modules {

  [ComVisible(false)]
  public class GeneratorModule : Module {

    private readonly AssemblyLister lister;
    
    public GeneratorModule(AssemblyLister lister) {
      this.lister = lister;
    }
    
    protected override void Load(ContainerBuilder builder) {

      // register systems generators
      builder
        .RegisterAssemblyTypes(lister.Assemblies.ToArray())
        .Where(t => typeof(IFriendlyDefaultProvider).IsAssignableFrom(t) && t.IsConcreteClass())
        .AsSelf().As<IFriendlyDefaultProvider>().SingleInstance();
      
      builder.RegisterType<FriendlyDefaultFactory>().SingleInstance();

      // Unlike the singletons above, every resolve or injection of these generators creates a new
      // object.
      builder.RegisterType<MethodOperatorGenerator>().InstancePerDependency();
      builder.RegisterType<MethodLoopGenerator>().InstancePerDependency();

    }    
  }
}
