using SeldaVik.Core.Maths;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
    [ComVisible(false)]
	public static class Smoothers
	{
		/// <summary>
		/// Leaves the keyframe unchanged at the ends of a track, where a neighbour is null.
		/// </summary>
		public static void SmoothFloat(FloatBezierKeyframe current, FloatBezierKeyframe left, FloatBezierKeyframe right, float scale)
		{
			if (left != null && right != null)
			{

				var cTime = current.Vector;
				var sTime = left.Vector;
				var eTime = right.Vector;


				var leftRight = BezierSmoothing.Smooth(cTime, sTime, eTime, scale);

				// Handles are stored relative to the keyframe, so each is the smoothed point minus
				// the key position.
				current.LeftHandle = (FloatBezierKnot)(leftRight.Item1 - cTime);
				current.RightHandle = (FloatBezierKnot)(leftRight.Item2 - cTime);

			}
		}
	}

}
