/*
 * Groups a flat Spread of floats into a Spread of SharpDX Vector2 values, two consecutive floats
 * per vector, for only Spread<float> to Spread<Vector2>. Each converter reuses one output spread.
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
    public class SpreadFloatToVector2ConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToVector2Converter : ITypeConverter
        {
            Spread<Vector2> spTo = new Spread<Vector2>();
            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;
                // Rounds the vector count up: 6 floats give 3 vectors, 7 give 4.
                var outputCount = ((spFrom.SliceCount / 2));
                if ((spFrom.SliceCount % 2) != 0)
                {
                    outputCount++;
                }

                spTo.SliceCount = outputCount;

                for (int i = 0; i < outputCount; i++)
                {
                    // Vector i takes floats 2i and 2i+1, so with 6 floats vector 2 reads slices 4
                    // and 5.
                    spTo[i] = new Vector2(spFrom[i * 2], spFrom[i * 2 + 1]);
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
            if (to == typeof(Spread<Vector2>))
            {
                return from == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToVector2Converter();
        }
    }
}
