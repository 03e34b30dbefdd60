/*
 * Registers one shared Timeline, timeline manager and clip manager. PlayTimelineService evaluates
 * that single timeline manager each frame.
 */
using Autofac;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Player.Composition.Modules {
	public class TimelinerModule : Module {
		protected override void Load(ContainerBuilder builder) {

			builder.RegisterType<SeldaVik.Runtime.Timeliner.Timeline>()
				.SingleInstance();

			builder.RegisterType<TimelineManagerBase>()
				.SingleInstance()
				.As<TimelineManagerBase>()
				.As<TimelineManagerBase>();

			builder.RegisterType<ClipManagerBase>()
				.SingleInstance()
				.As<ClipManagerBase>()
				.As<ClipManagerBase>();

		}
	}
}
