/*
 * Keeps the time-sorted keyframe list for one track, along with keyframe groups, detail-view
 * settings and change events. Adding, removing and clearing all end in Invalidate, which re-sorts
 * the list and raises the change notification. A keyframe's own ValueChanged also triggers that
 * notification. Subclasses react in OnKeyFramesChanged, which runs before the public
 * KeyFramesChanged event. SuspendUpdate silences both until ResumeUpdate. The ids and the name are
 * read through delegates on every access.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public abstract class TrackBase<TKeyFrame> : ITrack where TKeyFrame : Keyframe
	{
		/// <summary>
		/// The id delegates are invoked on every read, so each id reflects whatever the source
		/// returns at that moment.
		/// </summary>
		private readonly Func<Guid> groupId;

		private readonly Func<Guid> trackId;

		private Func<string> name;
		private readonly string pname;

		/// <summary>
		/// The list is re-sorted by Time on every Invalidate. KeyFrames and RawKeyFrames both
		/// return this same list instance.
		/// </summary>
		private List<TKeyFrame> keyframes = new List<TKeyFrame>();

		private readonly List<KeyframeGroup> ranges = new List<KeyframeGroup>();

		private bool isUpdateSuspended;

		private TrackDetails details;

		public event EventHandler KeyFramesChanged;

		public event EventHandler<Keyframe> KeyFrameAdded;

		public event EventHandler<Keyframe> KeyFrameRemoved;

		public event EventHandler DetailsLayoutChanged;

		public abstract Type DataType { get; }

		public TrackDetails Details
		{
			get
			{
				return this.details;
			}
		}

		public bool Looped { get; set; }

		private void RaiseDetailsLayoutChanged()
		{
			if (this.DetailsLayoutChanged != null)
			{
				this.DetailsLayoutChanged(this, EventArgs.Empty);
			}
		}

		protected void SuspendUpdate()
		{
			this.isUpdateSuspended = true;
		}

		/// <summary>
		/// Changes made while suspended are not replayed here. Call MarkUpdate afterwards to raise
		/// them.
		/// </summary>
		protected void ResumeUpdate()
		{
			this.isUpdateSuspended = false;
		}

		public TrackBase(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name)
		{
			this.groupId = groupId;
			this.trackId = trackId;
			this.name = name;
			this.pname = pname;
			// New tracks start with a details height of 75 and a details value range of -1 to 1.
			this.details = new TrackDetails
			{
				DetailsHeight = 75
			};
			DetailsRange = new Vector2(-1, 1);
		}

		public Vector2 DetailsRange { get; set; }

		public void ResetName(Func<string> name)
		{
			this.name = name;
		}

		public string ParameterName
		{
			get
			{
				return pname;
			}
		}

		protected void RaiseKeyFramesChanged()
		{
			// While suspended, both the subclass hook and the public event are skipped.
			if (this.isUpdateSuspended)
				return;
			this.OnKeyFramesChanged();
			
			if (this.KeyFramesChanged != null)
			{
				this.KeyFramesChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnKeyFramesChanged()
		{
		}

		public IReadOnlyList<TKeyFrame> KeyFrames
		{
			get
			{
				return this.keyframes;
			}
		}

		public Guid TrackId
		{
			get
			{
				return trackId();
			}
		}

		public Guid GroupId
		{
			get
			{
				return groupId();
			}
		}

		public IReadOnlyList<KeyframeGroup> Ranges
		{
			get
			{
				return this.ranges;
			}
		}

		public void AddRange(KeyframeGroup range)
		{
			this.ranges.Add(range);
		}

		public void RemoveRange(KeyframeGroup range)
		{
			this.ranges.Remove(range);
		}

		public IReadOnlyList<Keyframe> RawKeyFrames
		{
			get
			{
				return this.keyframes;
			}
		}

		public string Name
		{
			get
			{
				return name();
			}
			set
			{
				// The value is captured in a closure, so Name returns this fixed string from then
				// on, replacing any earlier delegate.
				string value2 = value;
				this.ResetName(()=> value2);
			}
		}

		/// <summary>
		/// Entries that are not TKeyFrame are skipped without notice, and an instance passed twice
		/// is added twice. KeyFrameAdded fires for each added key, followed by one sort and one
		/// change notification.
		/// </summary>
		public void AddKeyFrames(params Keyframe[] feyFramestoAdd)
		{
			Keyframe[] array = feyFramestoAdd;
			for (int i = 0; i < array.Length; i++)
			{
				Keyframe keyframe = array[i];
				if (keyframe is TKeyFrame)
				{
					this.keyframes.Add((TKeyFrame)((object)keyframe));
					keyframe.ValueChanged += new EventHandler(this.KeyFrame_ValueChanged);
					if (this.KeyFrameAdded != null)
					{
						this.KeyFrameAdded(this, keyframe);
					}
				}
			}
			this.Invalidate();
		}

		public void MarkUpdate()
		{
			this.RaiseKeyFramesChanged();
		}

		public void Invalidate()
		{
			// The comparer never returns 0, so keys with equal times end up in no guaranteed
			// order.
			this.keyframes.Sort((TKeyFrame k1, TKeyFrame k2) => (k1.Time < k2.Time) ? -1 : 1);
			this.RaiseKeyFramesChanged();
		}

		private void KeyFrame_ValueChanged(object sender, EventArgs e)
		{
			this.RaiseKeyFramesChanged();
		}

		/// <summary>
		/// Clear raises no KeyFrameRemoved events, only the single change notification from
		/// Invalidate.
		/// </summary>
		public void Clear()
		{
			this.ranges.Clear();
			this.keyframes.Clear();
			this.Invalidate();
		}

		public void RemoveKeyFrame(Keyframe keyframe)
		{
			// The method does nothing if the keyframe is not in this track.
			TKeyFrame keyframe2 = (from k in this.keyframes
								   where k == keyframe
								   select k).FirstOrDefault<TKeyFrame>();
			if (keyframe2 != null)
			{
				this.keyframes.Remove(keyframe2);
				// Only the first group holding the key is updated. A group left with one key or
				// none is dropped.
				KeyframeGroup range = (from r in this.ranges
									   where r.Keyframes.Contains(keyframe)
									   select r).FirstOrDefault<KeyframeGroup>();
				if (range != null)
				{
					range.Remove(keyframe);
					if (range.Keyframes.Count<Keyframe>() <= 1)
					{
						this.ranges.Remove(range);
					}
				}
				// The event fires after the key has left the list and its group, but before the
				// re-sort and the change notification.
				if (this.KeyFrameRemoved != null)
				{
					this.KeyFrameRemoved(this, keyframe2);
				}
				this.Invalidate();
			}
		}
	}
}
