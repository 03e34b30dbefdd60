/*
 * Produces count Vector2 points from CircleGenerator.GenerateXY using center, size, cycles and
 * phase. It writes them into a spread field that is resized and returned on every call.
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
    public class CircularGenerators
    {
        [Metadata("flt.library.collections.generators.circular", "Circular", "Generators", Author = "daldetro", HeaderKey="LambdaProcessor", SubCategory = "2d")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<Vector2> CircularGenerator2(Vector2 center, [Default(0.5f,0.5f)] Vector2 size, float phase, [Default(1f)] float cycles, [Default(1)] int count)
        {
            data.SliceCount = count;
            // The argument order differs from the parameter list: cycles goes before phase, and
            // the range written runs from 0 to count.
            CircleGenerator.GenerateXY(data.Buffer, center, size, cycles, phase, 0, count);
            return data;
        }

        private Spread<Vector2> data = new Spread<Vector2>();
    }
}
