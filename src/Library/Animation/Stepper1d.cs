/*
 * Produces a seeded random walk on a float, adding a random step scaled by width on each call
 * after the first.
 */
using System;
using System.Runtime.InteropServices;

using SharpDX;

using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Animation
{
	[Stateful]
	[ComVisible(false)]
	public class Stepper1d
	{
		bool first = true;
		float current;

		Random random = new Random();

		[Metadata("flt.library.base.animation.stepper", "RandomStep", "Animation", SubCategory = "", Author = "Seldavik", Help = "")]
		[Slicewise(false), Operator(false)]
		public float Random(float width, bool apply, float initialValue, bool reset, int initialSeed)
		{
			if(reset || first)
			{
				// Reseeding with initialSeed on reset makes the walk repeat the same sequence of
				// steps each time it restarts from initialValue.
				random = new Random(initialSeed);
				current = initialValue;

				first = false;
			}
			else
			{
				// Each step is width times a value NextFloat draws with bounds -0.5 and 0.5, so
				// width 0 holds the value.
				var next = RandomUtil.NextFloat(random, -0.5f, 0.5f);
				current += next * width;
			}

			return current;
		}
	}
}
