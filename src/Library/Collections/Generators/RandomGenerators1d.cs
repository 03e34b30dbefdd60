/*
 * Fills a count-sized float spread from a seed, either with RandomGenerator driven by input and
 * width or with GaussianNormalGenerator driven by input and standardDeviation. Both methods write
 * into and return one shared data field, so calling either overwrites what the other returned.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
	public class RandomGenerators1d
	{
		[Metadata("flt.library.collections.generators.randomfloat", "RandomValues", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<float> FloatRandomGenerator(float input, [Default(1f)] float width, int seed, [Default(1)] int count)
        {
            // Resizing before passing Buffer gives the generator count slots to fill from index 0.
            data.SliceCount = count;
            RandomGenerator.GenerateFloat(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }

        [Metadata("flt.library.collections.generators.gaussianfloat", "GaussianValues", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<float> FloatGaussianGenerator(float input, [Default(1f)] float standardDeviation, int seed, [Default(1)] int count)
        {
            // Sized the same way; the same data instance is filled and returned, replacing any
            // earlier random values.
            data.SliceCount = count;
            GaussianNormalGenerator.GenerateFloat(input, standardDeviation, seed, data.Buffer, 0, count);
            return data;
        }

        private Spread<float> data = new Spread<float>();
    }
}
