/*
 * Defines a keyframe holding a value of any type. The default equality comparer decides whether a
 * new value counts as a change before ValueChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class Keyframe<TValue> : Keyframe
	{
		TValue currentValue;

		public TValue Value
		{
			get
			{
				return this.currentValue;
			}
			set
			{
				if (!EqualityComparer<TValue>.Default.Equals(this.currentValue, value))
				{
					this.currentValue = value;
					RaiseValueChanged();
				}
			}
		}

		public override object RawValue
		{
			get
			{
				return Value;
			}
			set
			{
				// A value of another type throws InvalidCastException, and null throws when TValue
				// is a value type.
				Value = (TValue)value;
			}
		}

		public Keyframe<TValue> Parent { get; set; }

		public Keyframe(float time, TValue value) : base(time)
		{
			this.currentValue = value;
		}

		public override Keyframe Clone()
		{
			// Value is copied by assignment, so a reference-type value is shared with the
			// original.
			return new Keyframe<TValue>(this.Time, this.Value);
		}

		public override Keyframe CloneAlias()
		{
			// The alias starts with default(TValue) and keeps this keyframe as its Parent.
			return new Keyframe<TValue>(this.Time, default(TValue)) { Parent = this };
		}

		public override Keyframe RawParent
		{
			get
			{
				return Parent;
			}
		}
	}
}
