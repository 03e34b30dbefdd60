using System;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public static class KeyFrameExtensions
	{

		/// <summary>
		/// Gets the distance between the 0,0 and the knot of selected keyframe,
		/// since knots are relative to the keyframe this is the euclidean lenght of the tangent
		/// </summary>
		public static float LengthToKnot(this FloatBezierKeyframe keyFrame, FloatBezierKnot knot )
		{
			// Handles are stored relative to their keyframe, so the length of the knot vector is
			// the tangent length.
			return ((Vector2)knot).Length( );
		}

		/// <summary>
		/// This returns the direction of the tangent.
		/// </summary>
		public static Vector2 DirectionToKnot(this FloatBezierKeyframe keyFrame, FloatBezierKnot knot ) 
		{
			// A zero-length knot has no direction to normalize.
			return Vector2.Normalize( (Vector2)knot );
		}
		public static Vector2 DirectionToOther(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe other)
		{
			// Two keyframes at the same time and value give a zero vector here.
			return Vector2.Normalize(new Vector2(other.Time , other.Value ) - new Vector2( keyFrame.Time, keyFrame.Value));
		}
		public static float LengthToOther(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe other)
		{
			return Vector2.Distance(new Vector2(keyFrame.Time, keyFrame.Value), new Vector2(other.Time, other.Value));
		}

		/// <summary>
		/// equivalent to LengthToKnot(keyFrame, keyFrame.LeftHandle)
		/// </summary>
		public static float LeftLengthToKnot(this FloatBezierKeyframe keyFrame)
		{
			return LengthToKnot(keyFrame, keyFrame.LeftHandle);
		}
		/// <summary>
		/// equivalent to LengthToKnot(keyFrame, keyFrame.RightHandle)
		/// </summary>
		public static float RightLengthToKnot(this FloatBezierKeyframe keyFrame)
		{
			return LengthToKnot(keyFrame, keyFrame.RightHandle);
		}

		/// <summary>
		/// equivalent to DirectionToKnot(keyFrame, keyFrame.LeftHandle)
		/// </summary>
		public static Vector2 LeftDirectionToKnot(this FloatBezierKeyframe keyFrame)
		{
			return DirectionToKnot(keyFrame, keyFrame.LeftHandle);
		}
		/// <summary>
		/// equivalent to DirectionToKnot(keyFrame, keyFrame.RightHandle)
		/// </summary>
		public static Vector2 RightDirectionToKnot(this FloatBezierKeyframe keyFrame)
		{
			return DirectionToKnot(keyFrame, keyFrame.RightHandle);
		}

		/// <summary>
		/// Mirrors the left knot to the right.
		/// </summary>
		/// <param name="keyFrame">the keyframe to modify</param>
		public static void MirrorLeftToRightTangent(this FloatBezierKeyframe keyFrame)
		{
		    // Negating both components keeps the tangent straight through the key with equal
		    // length, e.g. a left handle at (-2, 1) gives a right handle at (2, -1).
		    keyFrame.RightHandle = new FloatBezierKnot(-keyFrame.LeftHandle.Time, -keyFrame.LeftHandle.Value);
		}

		/// <summary>
		/// Mirrors the right knot to the left.
		/// </summary>
		/// <param name="keyFrame">the keyframe to modify</param>
		public static void MirrorRightToLeftTangent(this FloatBezierKeyframe keyFrame)
		{
		    keyFrame.LeftHandle = new FloatBezierKnot(-keyFrame.RightHandle.Time, -keyFrame.RightHandle.Value);
		}

	
		/// <summary>
		/// Points the left handle toward the previous key at one third of the distance, which
		/// leaves that side of the segment straight. For example, a distance of 6 gives a handle
		/// length of 2.
		/// </summary>
		public static void EaseInLinear(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe previous)
		{
			var  direction =   DirectionToOther(keyFrame, previous);
			var  l = LengthToOther(keyFrame, previous);
			l/= 3;
			keyFrame.LeftHandle = new FloatBezierKnot(direction.X * l,direction.Y * l);
		}
		public static void EaseOutLinear(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe next)
		{

			var  direction =   DirectionToOther(keyFrame, next);

			var l = LengthToOther(keyFrame, next);
			l /= 3;
			keyFrame.RightHandle = new FloatBezierKnot(direction.X * l, direction.Y * l);
		}

		public static void EaseOutCubic(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe next)
		{

			// A flat handle one third of the way along in time gives a horizontal tangent. For
			// example, keys at 0 and 3 give a handle of (1, 0).
			var l = (next.Time - keyFrame.Time);

			l /= 3.0f;
			keyFrame.RightHandle = new FloatBezierKnot(l,0);

		}
		public static void EaseInCubic(this FloatBezierKeyframe keyFrame, FloatBezierKeyframe previous)
		{

			// previous.Time is earlier, so l is negative and the handle points left.
			var l = (previous.Time - keyFrame.Time);
			l /= 3.0f;
			keyFrame.LeftHandle = new FloatBezierKnot(l,0);
		}


		/// <summary>
		/// if the keyframe is for a composite track, we'll return the sum of it's value and this parent keyframe.
		/// </summary>
		public static float AbsoluteValue(this Keyframe<float> keyframe)
		{
			// Adds up values along the Parent chain. The chain must end at a keyframe with no
			// parent.
			if (keyframe.Parent != null) return keyframe.Value + keyframe.Parent.AbsoluteValue();
			return keyframe.Value;
		}
	}
}
