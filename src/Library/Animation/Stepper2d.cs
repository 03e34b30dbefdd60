/*
 * Produces a seeded random walk on a Vector2, starting from initialValue and reseeding with
 * initialSeed on the first call or on reset.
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
	public class Stepper2d
	{
		bool first = true;
		Vector2 current;

		Random random = new Random();

		[Metadata("flt.library.base.animation.stepper2d", "RandomStep", "Animation", SubCategory = "2d", Author = "Seldavik", Help = "")]
		[Slicewise(false), Operator(false)]
		public Vector2 Random(Vector2 width, bool apply, Vector2 initialValue, bool reset, int initialSeed)
		{
			if(reset || first)
			{
				random = new Random(initialSeed);
				current = initialValue;

				first = false;
			}
			else
			{
				// x is drawn before y on every call, so a given seed always yields the same
				// sequence of step pairs.
				var vx = RandomUtil.NextFloat(random, -0.5f, 0.5f);
				var vy = RandomUtil.NextFloat(random, -0.5f, 0.5f);

				// The vector product is per component, so each axis takes its own step size from
				// width.
				current += new Vector2(vx, vy) * width;
			}

			return current;
		}
	}
}
