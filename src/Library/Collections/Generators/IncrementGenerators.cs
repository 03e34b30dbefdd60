/*
 * Static generators size a caller-supplied spread and fill it by repeated addition. They produce a
 * fixed step from a start value, an even spread between two endpoints, and a hexagonal grid of
 * Vector2 points laid out row by row.
 */
using System.ComponentModel.Composition;
using System.Linq;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [FunctionLibrary("Increment generators")]
    public static class IncrementGenerators
    {
        [Metadata("flt.library.collections.generators.step", "Step", "Generators", Author = "daldetro", SubCategory = "Incremental", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void FloatIncrementalGenerator(ref Spread<float> output, float start, float step = 0.1f, int count = 1)
        {
            output.SliceCount = count;
            var value = start;
            var _step = step;

            // Start 1, step 0.5, count 3 gives 1, 1.5, 2.
            for (int i = 0; i < count; i++)
            {
                output[i] = value;
                value += _step;
            }
        }

        [Metadata("flt.library.collections.generators.evenbetween", "Step", "Generators", Author = "daldetro", Help = "Evenly distributes points along two values", SubCategory = "Range", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public static void StepRangeGenerator(ref Spread<float> output, [Default(0f)] float from, [Default(1f)] float to, [Default(1)] int count)
        {
            output.SliceCount = count;
            // Dividing by count-1 makes the last value land on to: from 0, to 1, count 5 gives a
            // step of 0.25 and values 0, 0.25, 0.5, 0.75, 1. With count 1 the step is not finite,
            // but only from is written.
            var step = (to - from) / (count - 1f);
            var value = from;

            for (int i = 0; i < count; i++)
            {
                output[i] = value;
                value += step;
            }
        }

        [Metadata("flt.library.collections.generators.hexagonalgrid", "HexagonalGrid", "Generators", Author = "daldetro", SubCategory = "", HeaderKey = "LambdaProcessor")]
        [Operator(false)]
        [IfAnyChanged]
        public static void HexagonalGridGenerator(ref Spread<Vector2> output, Vector2 origin, float radius = 1, int countX = 6, int countY = 6)
        {
            output.SliceCount = countX * countY;
            // Columns are sqrt(0.75)*radius apart and rows 0.75*radius apart, so radius 1 gives
            // about 0.866 by 0.75.
            var width = (float)System.Math.Sqrt(0.75) * radius;
            var height = 3f / 4 * radius;

            var slice = 0;
            for (int j = 0; j < countY; j++)
            {
                // Odd rows shift right by half a column so their points sit between those of
                // neighbouring rows. origin then offsets the whole row.
                var start = j % 2 != 0 ? new Vector2(width / 2, j * height) : new Vector2(0, j * height);
                start += origin;
                for (int i = 0; i < countX; i++)
                {
                    output[slice++] = start + new Vector2(i * width, 0);
                }
            }
        }
    }
}
