/*
 * Two static entry points size a caller-supplied Vector2 spread to count and let
 * BlueNoiseGenerator fill its buffer from count, sampleMultiplier and seed. The two bodies are
 * identical, and the class has no fields, so all results live in the spread passed by reference.
 */
using System;
using System.ComponentModel.Composition;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SharpDX;
using SeldaVik.Core.Maths;

namespace SeldaVik.Library.Collections.Generators
{
	[FunctionLibrary("Blue noise")]
	public static class BlueNoiseGeneratorNoseNode
	{
		[Metadata("flt.library.collections.generators.bluenoise2", "BlueNoise", "Generators", Author = "daldetro", HeaderKey="LambdaProcessor", SubCategory = "2d")]
        [Operator(false)]
        [IfAnyChanged]
        public static void Generate2([Default(1)] int count, [Default(1)] int sampleMultiplier, int seed, ref Spread<Vector2> output)
        {
            // Sizing before the call ensures Buffer holds count slots for the generator to fill.
            output.SliceCount = count;

			BlueNoiseGenerator.Generate(output.Buffer, count, sampleMultiplier, seed);
        }

		[Metadata("flt.library.collections.generators.bluenoise3", "BlueNoise3", "Generators", Author = "daldetro", HeaderKey="LambdaProcessor", SubCategory = "2d")]
        [Operator(false)]
        [IfAnyChanged]
        public static void Generate3([Default(1)] int count, [Default(1)] int sampleMultiplier, int seed, ref Spread<Vector2> output)
        {
            // Same steps as Generate2: size the output to count, then let the generator fill the
            // buffer.
            output.SliceCount = count;

			BlueNoiseGenerator.Generate(output.Buffer, count, sampleMultiplier, seed);
        }
	}
}
