/*
 * Drives timeline playback from the application's frame events. Each begin-frame, it rebinds
 * keyboard handling to the first output control, starts playback on the first frame when
 * configured, and evaluates the timeline manager. Each end-frame, it requests quit once playback
 * time passes the configured limit. Space toggles play and Return seeks to zero.
 */
using SeldaVik.Core.Application;
using SeldaVik.Core.Input;
using SeldaVik.Core.Library;
using SeldaVik.Core.Services;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System;

namespace SeldaVik.Player.Composition.Services {
	[ApplicationService("Timeline service")]
	public class PlayTimelineService {
		private readonly ApplicationQuitRequest quitRequest;
		readonly TimelineManagerBase timelineManager;
		readonly FlareApplicationContext applicationContext;
		readonly OutputWindowCollector windowCollector;

		/// <summary>
		/// The control whose KeyDown is currently hooked, kept so the handler can be moved when the
		/// first output control changes.
		/// </summary>
		FlareControl currentControl;
		bool firstFrame=true;
		public PlayTimelineService(FlareApplicationContext applicationContext, TimelineManagerBase timelineManager, 
			ApplicationQuitRequest quitRequest,
			OutputWindowCollector windowCollector) {
			this.applicationContext = applicationContext;
			this.timelineManager = timelineManager;
			this.quitRequest = quitRequest;
			this.windowCollector = windowCollector;
			this.applicationContext.OnBeginFrame += ApplicationContext_OnBeginFrame;
			this.applicationContext.OnEndFrame += ApplicationContext_OnEndFrame;

		}

		private void CurrentControl_KeyDown(object sender, KeyStateEventArgs e) {

			if(e.Key == InputKey.Space) {
				timelineManager.Player.TogglePlay();
			}
			if(e.Key == InputKey.Return) {
				timelineManager.Player.DirectSeek(0f);
			}
		}

		private void ApplicationContext_OnEndFrame(object sender, EventArgs e) {
			if(PlayerConfiguration.AutoQuit) {
				// The comparison is in seconds. With AutoQuitTime at 60, the quit request is made
				// on the first frame that ends after 60 s of playback, and again on every frame
				// after that.
				if(timelineManager.Player.CurrentTime.TotalSeconds > PlayerConfiguration.AutoQuitTime)
					quitRequest.RequestQuit();
			}
		}

		private void ApplicationContext_OnBeginFrame(object sender, EventArgs e) {

			// Index 0 is read directly, so at least one output control must exist before the first
			// frame.
			if(currentControl != windowCollector.AllControls[0]) {
				if(currentControl != null)
					currentControl.KeyDown -= CurrentControl_KeyDown;
				currentControl = windowCollector.AllControls[0];
				if(currentControl != null)
					currentControl.KeyDown += CurrentControl_KeyDown;
			}
					// firstFrame is cleared only inside this branch. Playback is therefore started
					// at most once, and a later pause is never undone here.
					if(PlayerConfiguration.AutoStartTimeline && firstFrame) {
						if(!timelineManager.Player.IsPlaying) {
							timelineManager.Player.Play();
						}
						firstFrame = false;
					}
			
			// Evaluation runs every frame, whether playing or paused, after any key rebinding and
			// autostart.
			timelineManager.Evaluate();
		}
	}
}
