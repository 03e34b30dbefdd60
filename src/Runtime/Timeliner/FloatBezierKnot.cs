/*
 * Represents an immutable time and value pair used as a bezier handle. Implicit conversions map it
 * to and from Vector2, with X as time and Y as value.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public sealed class FloatBezierKnot
	{
		readonly float time, value;

		public FloatBezierKnot(float time, float value)
		{
			this.time = time;
			this.value = value;
		}

		public float Time
		{
			get
			{
				return time;
			}
		}

		public float Value
		{
			get
			{
				return value;
			}
		}

		public FloatBezierKnot Clone()
		{
			return new FloatBezierKnot(time, value);
		}

		public static implicit operator Vector2(FloatBezierKnot knot)
		{
			return new Vector2(knot.time, knot.value);
		}

		public static implicit operator FloatBezierKnot(Vector2 v)
		{
			return new FloatBezierKnot(v.X, v.Y);
		}
	}
}
