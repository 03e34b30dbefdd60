/*
 * Registers one OutputWindowCollector, shared by every consumer such as PlayTimelineService.
 */
using Autofac;
using SeldaVik.Core.Input;

namespace SeldaVik.Player.Composition.Modules {
	public class InputModule : Module {
		protected override void Load(ContainerBuilder builder) {
			builder.RegisterType<OutputWindowCollector>()
				.SingleInstance();
		}
	}
}
