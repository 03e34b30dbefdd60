/*
 * Groups a flat Spread of floats into a Spread of SharpDX Vector3 values, three consecutive floats
 * per vector, for only Spread<float> to Spread<Vector3>. Each converter reuses one output spread.
 * The copy goes through the spreads' indexers rather than their buffers.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadFloatToVector3ConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToVector3Converter : ITypeConverter
        {
            Spread<Vector3> spTo = new Spread<Vector3>();
            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;
                // Rounds the vector count up: 9 floats give 3 vectors, 10 give 4.
                var outputCount = ((spFrom.SliceCount / 3));
                if ((spFrom.SliceCount % 3) != 0)
                {
                    outputCount++;
                }

                spTo.SliceCount = outputCount;

                for (int i = 0; i < outputCount; i++)
                {
                    // Vector i takes floats 3i to 3i+2, so with 9 floats vector 2 reads slices 6,
                    // 7 and 8.
                    spTo[i] = new Vector3(spFrom[i * 3], spFrom[i * 3 + 1], spFrom[i * 3 + 2]);
                }
                return spTo;
            }

            public bool Warning
            {
                get {
                    return false;
                }
            }

            public string WarnMessage
            {
                get {
                    return "";
                }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (to == typeof(Spread<Vector3>))
            {
                return from == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToVector3Converter();
        }
    }
}
