/*
 * Defines the base keyframe: a time that raises TimeChanged on change, a Guid id that is new for
 * each instance, and a ValueChanged event that subclasses raise. Clone, CloneAlias, RawParent and
 * RawValue are left to subclasses.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public abstract class Keyframe
	{
		protected float time;
		Guid uniqueId;
		public abstract Keyframe Clone();
		public abstract Keyframe CloneAlias();
		public abstract Keyframe RawParent { get; }

		public abstract object RawValue { get; set; }

		public Keyframe(float time)
		{
			this.uniqueId = Guid.NewGuid();
			// Goes through the virtual property, so a subclass override runs during construction;
			// a time of 0 matches the field's default and raises nothing.
			this.Time = time;
		}

		public virtual float Time
		{
			get
			{
				return time;
			}
			set
			{
				if (time != value)
				{
					time = value;
					RaiseTimeChanged();
				}
			}
		}

		protected void RaiseTimeChanged()
		{
			if (TimeChanged != null)
				TimeChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Replaces the id generated at construction, for example with one restored from saved
		/// data; no event is raised.
		/// </summary>
		public void SetUid(Guid uniqueId)
		{
			this.uniqueId = uniqueId;
		}
		public Guid UniqueId
		{
			get
			{
				return uniqueId;
			}
		}

		public event EventHandler TimeChanged;

		public event EventHandler ValueChanged;

		protected void RaiseValueChanged()
		{
			if (ValueChanged != null)
				ValueChanged(this, EventArgs.Empty);
		}
	}
}
