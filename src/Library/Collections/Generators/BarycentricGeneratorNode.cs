/*
 * Fills a Vector3 spread with count values that BarycentricGenerator produces from a seed. The
 * spread is a field reused on every call, so the same instance is returned each time and each call
 * overwrites the previous result.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class BarycentricGeneratorNode
    {
        [Metadata("flt.library.collections.generators.barycentric", "Barycentric", "Generators", SubCategory = "", Author = "daldetro", HeaderKey="LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector3> Generate(int seed, [Default(1)] int count)
        {
            // Resizing first gives Buffer room for count entries before the generator writes from
            // index 0.
            data.SliceCount = count;
            BarycentricGenerator.Generate(data.Buffer, seed, 0, data.SliceCount);

            return data;
        }

        private Spread<Vector3> data = new Spread<Vector3>();
    }
}
