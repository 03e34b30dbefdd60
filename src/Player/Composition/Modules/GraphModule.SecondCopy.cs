/*
 * Registers Project, ProjectLoader, MainGraph and MainGraphFactory as single instances, so every
 * resolve from this container or its child scopes shares one of each.
 */
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Core.Application;
using SeldaVik.Core.Engine;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Player.Composition.Modules {

  [ComVisible(false)]
  public class GraphModule : Module {
    protected override void Load(ContainerBuilder builder) {
      builder.RegisterType<Project>().SingleInstance();
      builder.RegisterType<ProjectLoader>().SingleInstance();
     
      builder.RegisterType<MainGraph>().SingleInstance();
      builder.RegisterType<MainGraphFactory>().SingleInstance();
    }
  }  
}
