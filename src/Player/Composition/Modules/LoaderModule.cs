/*
 * Registers the loading services: the string parameter converter, NodeInstanceFactory as the node
 * instance provider, a singleton converter registry, and every ITypeConverterFactory class found
 * in the listed assemblies. Any type marked with ApplicationServiceAttribute that passes
 * IsConcreteClass becomes a singleton exposed as itself and as all its interfaces, and it logs its
 * start when first created.
 */
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Module = Autofac.Module;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Services;
using SeldaVik.Player.Composition.Factories;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Player.Composition.Modules {

  [ComVisible(false)]
  public class LoaderModule : Module {

    private readonly AssemblyLister lister;
    public LoaderModule(AssemblyLister lister) {
      this.lister = lister;
    }
    
    protected override void Load(ContainerBuilder builder) {
    
      builder.RegisterType<StringParameterConverter>().SingleInstance();
      // No lifetime is given, so Autofac's default applies: a new factory per dependency, each
      // holding the scope it was resolved from as its parent.
      builder.RegisterType<NodeInstanceFactory>().As<INodeInstanceProvider>();

      // load type converters
      builder.RegisterType<TypeConverterRegistry>().SingleInstance();
      // Registered only as the interface and per dependency; resolving a collection of
      // ITypeConverterFactory yields one instance of each matching class.
      builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
        .Where(t => typeof (ITypeConverterFactory).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
        .As<ITypeConverterFactory>();
      
      builder.RegisterAssemblyTypes(lister.Assemblies.ToArray())
        .Where(t => t.IsConcreteClass() && t.HasAttribute<ApplicationServiceAttribute>())
        .AsSelf().AsImplementedInterfaces().SingleInstance()
        .OnActivated(ctx => {
                       // Because each service is a singleton, this runs once per service; it reads
                       // the attribute's Name for the log message and gets ILogger from the
                       // activation context.
                       ApplicationServiceAttribute attr = (ApplicationServiceAttribute)ctx.Instance.GetType().GetCustomAttribute(typeof(ApplicationServiceAttribute));
                       ILogger l = ctx.Context.Resolve<ILogger>();
                       l.Log(NotificationSeverity.Info, string.Format("Started Service : {0}", attr.Name));
                     }
          );
    }
  }
}
