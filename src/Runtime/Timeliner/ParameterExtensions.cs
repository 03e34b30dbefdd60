/*
 * Turns a string parameter into a keyed choice of timeline tracks, taken from the clip manager or
 * the timeline manager. The lambda reads the manager's Timeline each time it is invoked. Each
 * choice pairs a track id with its "group-track" name.
 */
using SeldaVik.API;
using SeldaVik.Core.IO;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
	public static class ParameterExtensions {

		public static INodeParameter<string> AsClipList(this INodeParameter<string> parameter, ClipManagerBase clipManager)
		{
			parameter.SetAsKeyedChoice(() => clipManager.Timeline.GetTracksIdToNameMapping());
			return parameter;
		}

		public static INodeParameter<string> AsTrackList(this INodeParameter<string> parameter, TimelineManagerBase  timelineManager)
		{
			parameter.SetAsKeyedChoice(() => timelineManager.Timeline.GetTracksIdToNameMapping());
			return parameter;
		}
	}
}
