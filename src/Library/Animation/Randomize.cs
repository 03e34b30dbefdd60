/*
 * Outputs a pseudo-random float from 0 up to but not including 1, drawing a new one only on
 * enabled calls.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
	[Stateful]
	[ComVisible(false)]
	public class Randomize
	{
		Random random = new Random();
		private float lastValue;

		[Metadata("flt.library.base.animation.random", "Random", "Animation", SubCategory = "", Author = "Seldavik", Help = "")]
		[Slicewise(false), Operator(false)]
		public float Random(
			bool enabled = true)
		{
			// When disabled the last drawn value is held; before any enabled call it is 0.
			if(enabled)
			{
				lastValue = (float)random.NextDouble();
			}
			
			return lastValue;
		}
	}
}
