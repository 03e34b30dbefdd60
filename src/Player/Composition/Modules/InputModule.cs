/*
 * Registers a null clipboard service, the output collector and a text provider, each as a single
 * shared instance.
 */
using System.Runtime.InteropServices;
using Autofac;
using SeldaVik.Core.Input;
using SeldaVik.UIKit;

namespace SeldaVik.Player.Composition.Modules {
  [ComVisible(false)]
  public class InputModule : Module {

    protected override void Load(ContainerBuilder builder) {
      builder.RegisterType<NullClipboardService>().As<IClipboardService>().SingleInstance();
      builder.RegisterType<OutputWindowCollector>().SingleInstance();
      
      // AutoActivate builds this when the container is built, and OnActivated then stores it in
      // InteractionContext.TextProvider.
      builder.RegisterType<TextProvider>().SingleInstance().AutoActivate().SingleInstance()
        .OnActivated(ct => InteractionContext.TextProvider = ct.Instance);
    }
  }
}
