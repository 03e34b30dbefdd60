/*
 * Keeps the play head's time and play state; Advance either copies ManualTime or adds the frame
 * time while playing, and play state changes raise PlayStatusChanged.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	/// <summary>
	/// The play head of a timeline. While playing, Advance moves it by the frame time; under
	/// external control it follows ManualTime instead.
	/// </summary>
	[ComVisible(false)]
	public class TimelinePlayer
	{
		private TimeSpan currentTime;
		private bool isPlaying;

		/// <summary>
		/// When set, Advance copies ManualTime on every call whether or not the player is playing.
		/// </summary>
		public bool externalControl;

		public TimeSpan ManualTime { get; set; }

		public TimeSpan CurrentTime
		{
			get { return currentTime; }
		}

		public bool IsPlaying
		{
			get { return isPlaying; }
		}

		public event EventHandler PlayStatusChanged;

		public void Play()
		{
			SetPlaying(true);
		}

		public void Pause()
		{
			SetPlaying(false);
		}

		public void TogglePlay()
		{
			SetPlaying(!isPlaying);
		}

		public void Stop()
		{
			SetPlaying(false);
			// Stop rewinds to zero after pausing; the event fires only if it was playing.
			currentTime = TimeSpan.Zero;
		}

		public void Seek(float time)
		{
			DirectSeek(time);
		}

		public void DirectSeek(float time)
		{
			// Seek and DirectSeek take seconds and do not change the play state.
			currentTime = TimeSpan.FromSeconds(time);
		}

		public void Advance(TimeSpan elapsed)
		{
			if (externalControl)
				currentTime = ManualTime;
			else if (isPlaying)
				currentTime += elapsed;
		}

		private void SetPlaying(bool playing)
		{
			// Setting the same state again raises no event.
			if (isPlaying == playing)
				return;
			isPlaying = playing;
			if (PlayStatusChanged != null)
				PlayStatusChanged(this, EventArgs.Empty);
		}
	}
}
