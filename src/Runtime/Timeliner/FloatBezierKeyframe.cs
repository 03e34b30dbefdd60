/*
 * Defines a float keyframe with two bezier handles whose time and value are offsets from the
 * keyframe's own time and value. The absolute handle properties add those offsets back. Value,
 * NoInterpolation and handle setters raise ValueChanged only when something differs, and Time
 * raises TimeChanged. Clone copies the data; CloneAlias makes a keyframe with value 0 that points
 * back to this one through Parent.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public class FloatBezierKeyframe : Keyframe
	{
		FloatBezierKnot leftHandle, rightHandle;
		float currentValue;
		bool noInterpolation;

		public float Value
		{
			get
			{
				return currentValue;
			}
			set
			{
				// Plain float comparison, so assigning NaN raises ValueChanged every time, because
				// NaN never equals itself.
				if (currentValue != value)
				{
					currentValue = value;
					RaiseValueChanged();
				}
			}
		}

		public bool NoInterpolation
		{
			get
			{
				return this.noInterpolation;
			}
			set
			{
				if (this.noInterpolation != value)
				{
					this.noInterpolation = value;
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
				Value = (float)value;
			}
		}

		public override float Time
		{
			get
			{
				return base.Time;
			}
			set
			{
				if (this.time != value)
				{
					time = value;
					RaiseTimeChanged();
				}
			}
		}

		public float LeftHandleAbsoluteTime
		{
			get
			{
				// Example: time 2 with a left handle time of -0.5 gives 1.5.
				return time + leftHandle.Time;
			}
		}

		public float RightHandleAbsoluteTime
		{
			get
			{
				return time + rightHandle.Time;
			}
		}

		public float LeftHandleAbsoluteValue
		{
			get
			{
				return currentValue + leftHandle.Value;
			}
		}

		public float RightHandleAbsoluteValue
		{
			get
			{
				return currentValue + rightHandle.Value;
			}
		}

		public SharpDX.Vector2 Vector
		{
			get
			{
				return new SharpDX.Vector2(time, currentValue);
			}
		}

		public FloatBezierKnot LeftHandle
		{
			get
			{
				return leftHandle;
			}
			set
			{
				// FloatBezierKnot does not override Equals, so a new knot with the same numbers
				// still counts as a change.
				if (!leftHandle.Equals(value))
				{
					leftHandle = value;
					RaiseValueChanged();
				}
			}
		}

		public FloatBezierKnot RightHandle
		{
			get
			{
				return rightHandle;
			}
			set
			{
				if (!rightHandle.Equals(value))
				{
					rightHandle = value;
					RaiseValueChanged();
				}
			}
		}

		public FloatBezierKeyframe Parent { get; set; }

		public FloatBezierKeyframe(float time, float value, FloatBezierKnot leftHandle, FloatBezierKnot rightHandle) : base(time)
		{
			this.currentValue = value;
			this.leftHandle = leftHandle;
			// Knots are stored as given; they are immutable, so sharing one between keyframes
			// cannot alter either.
			this.rightHandle = rightHandle;
		}


		public override Keyframe Clone()
		{
			// The copy gets a fresh UniqueId from the base constructor, and Parent is not copied.
			var k = new FloatBezierKeyframe(this.Time, this.Value, leftHandle.Clone(), rightHandle.Clone());
			k.noInterpolation = this.noInterpolation;
			return k;
		}

		public override Keyframe CloneAlias()
		{
			// Keeps time, handles and NoInterpolation but sets the value to 0 and links back
			// through Parent.
			var k = new FloatBezierKeyframe(this.Time, 0, leftHandle.Clone(), rightHandle.Clone());
			k.noInterpolation = this.noInterpolation;
			k.Parent = this;
			return k;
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
