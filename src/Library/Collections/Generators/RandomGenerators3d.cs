/*
 * Fills a reused Vector3 spread with count values from RandomGenerator.GenerateVector3, driven by
 * input, width and seed. The same spread instance is returned on every call.
 */
using System.ComponentModel.Composition;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
	public class RandomGenerators3d
	{
		[Metadata("flt.library.collections.generators.randomvector3", "RandomVector3", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector3> Generate(Vector3 input, [Default(1f)] Vector3 width, int seed, [Default(1)] int count)
        {
            // Sizing first gives Buffer count slots for the generator to write from index 0.
            data.SliceCount = count;
            RandomGenerator.GenerateVector3(input, width, seed, data.Buffer, 0, data.SliceCount);
            return data;
        }

        private Spread<Vector3> data = new Spread<Vector3>();
    }
}
