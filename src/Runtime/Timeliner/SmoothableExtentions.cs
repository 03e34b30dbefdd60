/*
 * Applies ISmoothable.Smooth to each keyframe in sequence order with the same scale; an empty
 * sequence does nothing.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Timeliner
{
	[ComVisible(false)]
	public static class SmoothableExtentions
	{
		public static void Smooth(this ISmoothable smoothable, IEnumerable<Keyframe> keyFrames, float scale)
		{
			foreach (var kf in keyFrames)
			{
				smoothable.Smooth(kf, scale);
			}
		}
	}
}
