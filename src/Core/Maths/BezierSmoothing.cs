/*
 * Computes the pair of Bezier control points around a path point from its neighbours, so segments
 * meeting there join smoothly. The float, Vector2 and Vector3 overloads use the same three cases:
 * no left neighbour, no right neighbour, or both. At least one neighbour must be given, because
 * reading .Value of an empty nullable throws InvalidOperationException.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Maths
{
	/// <summary>
	/// Provides methods for smoothing values using Bezier interpolated values.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
    public static class BezierSmoothing
    {
		public static Tuple<float, float> Smooth(float current, float? left, float? right, float scale = 1)
		{
			// With no left neighbour, the first handle stays on the point and the second reaches
			// toward the right one; for example, current 2, right 5 and scale 0.5 give (2, 3.5).
			if(left == null)
			{
				float c1 = current;
				float delta = right.Value - c1;
				float c2 = c1 + scale * delta;
				return new Tuple<float, float>(c1, c2);
			}

			// Here c2 is the left neighbour itself, and c1 is pushed away from it by scale times
			// the step; for example, left 1, current 3 and scale 0.5 give (2, 1).
			if(right == null)
			{
				float c2 = left.Value;
				float delta = current - c2;
				float c1 = current - scale * delta;
				return new Tuple<float, float>(c1, c2);
			}

			float l = left.Value;
			float c = current;
			float r = right.Value;
			
			// For example, l 0, c 2, r 6 and scale 0.5 give (1, 4); scale 0 collapses both handles
			// onto the point.
			float c1_ = c - scale * (c - l);
			float c2_ = c + scale * (r - c);
			
			return new Tuple<float, float>(c1_, c2_);
		}

		public static Tuple<Vector2, Vector2> Smooth(Vector2 current, Vector2? left, Vector2? right, float scale = 1)
		{
			if(left == null)
			{
				Vector2 c1 = current;
				Vector2 delta = right.Value - c1;
				Vector2 c2 = c1 + scale * delta;
				return new Tuple<Vector2, Vector2>(c1, c2);
			}

			if(right == null)
			{
				Vector2 c2 = left.Value;
				Vector2 delta = current - c2;
				Vector2 c1 = current - scale * delta;
				return new Tuple<Vector2, Vector2>(c1, c2);
			}

			Vector2 l = left.Value;
			Vector2 c = current;
			Vector2 r = right.Value;
			
			// Both handles lie on the line through c parallel to the left-to-right chord, and each
			// handle's length is scale times the distance to its own neighbour. For example, l
			// (0,0), c (3,4), r (6,0) and scale 1 give handles (-2,4) and (8,4).
			Vector2 dnorm = (r - l); dnorm.Normalize();
			
			Vector2 c1_ = c - scale * dnorm * (c - l).Length();
			Vector2 c2_ = c + scale * dnorm * (r - c).Length();
			
			return new Tuple<Vector2, Vector2>(c1_, c2_);
		}

		public static Tuple<Vector3, Vector3> Smooth(Vector3 current, Vector3? left, Vector3? right, float scale = 1)
		{
			if(left == null)
			{
				Vector3 c1 = current;
				Vector3 delta = right.Value - c1;
				Vector3 c2 = c1 + scale * delta;
				return new Tuple<Vector3, Vector3>(c1, c2);
			}

			if(right == null)
			{
				Vector3 c2 = left.Value;
				Vector3 delta = current - c2;
				Vector3 c1 = current - scale * delta;
				return new Tuple<Vector3, Vector3>(c1, c2);
			}

			Vector3 l = left.Value;
			Vector3 c = current;
			Vector3 r = right.Value;
			
			// This follows the same rule as the Vector2 overload.
			Vector3 dnorm = (r - l); dnorm.Normalize();
			
			Vector3 c1_ = c - scale * dnorm * (c - l).Length();
			Vector3 c2_ = c + scale * dnorm * (r - c).Length();
			
			return new Tuple<Vector3, Vector3>(c1_, c2_);
		}
    }
}
