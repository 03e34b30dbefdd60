/*
 * Generates 2d point sets: a fixed-size random spread through RandomGenerator, and Poisson disc
 * sets over a circle, ellipse or rectangle. For the disc sets the sampler, not a count, decides
 * how many points exist. Each disc method seeds a fresh System.Random, so the same seed and inputs
 * repeat the same points. All methods write into one shared data field and return it.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;
using System;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
	public class RandomGenerators2d
	{
		[Metadata("flt.library.collections.generators.randomvector2", "RandomVector2", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> Generate(Vector2 input, [Default(1f)] Vector2 width, int seed, [Default(1)] int count)
        {
            data.SliceCount = count;
            RandomGenerator.GenerateVector2(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }

        [Metadata("flt.library.collections.generators.disccircle", "PoissonDiscCircle", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscCircle(Vector2 center, [Default(0.1f)] float radius, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            // A new Random per call, rather than a stored one, keeps the output dependent only on
            // the arguments.
            var random = new Random(seed);
            var list = PoissonDiscGenerator.SampleCircle(center, radius, minimumDistance, modulation, random);
            // data takes its contents from the sampled list, so the output length follows however
            // many points the sampler returned.
            data.AssignFrom(list);

            return data;
        }

        [Metadata("flt.library.collections.generators.discellipse", "PoissonDiscEllipse", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscEllipse(Vector2 center, [Default(0.1f)] Vector2 radius, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            var random = new Random(seed);
            var list = PoissonDiscGenerator.SampleEllipse(center, radius, minimumDistance, 30, modulation, random);
            data.AssignFrom(list);

            return data;
        }

        [Metadata("flt.library.collections.generators.discrectangle", "PoissonDiscRectangle", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> GenerateDiscRectangle(Vector2 center, [Default(0.1f)] Vector2 size, float minimumDistance, Func<Vector2, float> modulation, int seed)
        {
            // For the rectangle below, center (1,1) and size (2,4) give x 0, y -1, 2 wide and 4
            // tall.
            var random = new Random(seed);
            // The rectangle is centred on center, with size as its width and height.
            var list = PoissonDiscGenerator.SampleRectangle(new SharpDX.RectangleF(center.X - size.X * 0.5f, center.Y - size.Y * 0.5f, size.X, size.Y), minimumDistance, modulation, random);
            data.AssignFrom(list);

            return data;
        }

        /// <summary>
        /// Shared by all four methods; each call replaces its contents.
        /// </summary>
        private Spread<Vector2> data = new Spread<Vector2>();
    }
}
