/*
 * Registers Timeline, TimelineManagerBase and ClipManagerBase as container-wide single instances,
 * each resolved through its own type.
 */
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Player.Composition.Modules {

  [ComVisible(false)]
  public class TimelinerModule : Module {
    protected override void Load(ContainerBuilder builder) {
      builder.RegisterType<Timeline>().SingleInstance();
      
      builder.RegisterType<TimelineManagerBase>().SingleInstance().As<TimelineManagerBase>().As<TimelineManagerBase>();
      builder.RegisterType<ClipManagerBase>().SingleInstance().As<ClipManagerBase>().As<ClipManagerBase>();
    }
  }
}
