using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	/// <summary>
	/// Time range, sampling and keyframe look-ups of a track; keyframes are kept sorted by time.
	/// </summary>
	[ComVisible(false)]
	public static class TrackExtensions
	{
		public static float MinTime(this ITrack track)
		{
			return track.RawKeyFrames.Count == 0 ? 0f : track.RawKeyFrames[0].Time;
		}

		public static float MaxTime(this ITrack track)
		{
			return track.RawKeyFrames.Count == 0 ? 0f : track.RawKeyFrames[track.RawKeyFrames.Count - 1].Time;
		}

		/// <summary>
		/// Maps a play time into the track's time range: Once keeps it, Loop wraps it around and
		/// PingPong runs back and forth.
		/// </summary>
		public static float GetSamplingTime(this ITrack track, float time, PlayMode playMode)
		{
			float min = track.MinTime();
			float length = track.MaxTime() - min;
			if (playMode == PlayMode.Once || length <= 0f)
				return time;

			float t = (time - min) % (2f * length);
			if (t < 0f)
				t += 2f * length;
			if (playMode == PlayMode.Loop)
				return min + t % length;
			return min + (t <= length ? t : 2f * length - t);
		}

		/// <summary>
		/// The first keyframe when time is at or before it, the last when time is at or after it,
		/// else null.
		/// </summary>
		public static TKeyFrame CheckEdgeCase<TKeyFrame>(this TrackBase<TKeyFrame> track, float time) where TKeyFrame : Keyframe
		{
			var keyframes = track.KeyFrames;
			if (keyframes.Count == 0)
				return null;
			if (time <= keyframes[0].Time)
				return keyframes[0];
			if (time >= keyframes[keyframes.Count - 1].Time)
				return keyframes[keyframes.Count - 1];
			return null;
		}

		public static int IndexOf<TKeyFrame>(this TrackBase<TKeyFrame> track, TKeyFrame keyFrame) where TKeyFrame : Keyframe
		{
			for (int i = 0; i < track.KeyFrames.Count; i++)
				if (track.KeyFrames[i] == keyFrame)
					return i;
			return -1;
		}

		public static TValue GetLastKeyFrameValue<TValue>(this StepTrack<TValue> track, float time)
		{
			var keyframe = LastKeyFrame(track, time);
			return keyframe == null ? default(TValue) : keyframe.Value;
		}

		public static float GetLastKeyFrameValue(this FloatBezierTrack track, float time)
		{
			var keyframe = LastKeyFrame(track, time);
			return keyframe == null ? 0f : keyframe.Value;
		}

		/// <summary>
		/// The last keyframe at or before time, or the first one when time is before all of them.
		/// </summary>
		private static TKeyFrame LastKeyFrame<TKeyFrame>(TrackBase<TKeyFrame> track, float time) where TKeyFrame : Keyframe
		{
			var keyframes = track.KeyFrames;
			if (keyframes.Count == 0)
				return null;
			var result = keyframes[0];
			for (int i = 1; i < keyframes.Count && keyframes[i].Time <= time; i++)
				result = keyframes[i];
			return result;
		}
	}
}
