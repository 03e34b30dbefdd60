/*
 * Groups a flat Spread of floats into a Spread of SharpDX Vector4 values, four consecutive floats
 * per vector, for only Spread<float> to Spread<Vector4>. Each converter reuses one output spread.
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
    public class SpreadFloatToVector4ConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToVector4Converter : ITypeConverter
        {
            Spread<Vector4> spTo = new Spread<Vector4>();
            public object Convert(object from)
            {
                var spFrom = (Spread<float>)from;
                // Rounds the vector count up: 8 floats give 2 vectors, 9 give 3.
                var outputCount = ((spFrom.SliceCount / 4));
                if ((spFrom.SliceCount % 4) != 0)
                {
                    outputCount++;
                }

                spTo.SliceCount = outputCount;

                for (int i = 0; i < outputCount; i++)
                {
                    // Vector i takes floats 4i to 4i+3, so with 8 floats vector 1 reads slices 4
                    // to 7.
                    spTo[i] = new Vector4(spFrom[i * 4], spFrom[i * 4 + 1], spFrom[i * 4 + 2], spFrom[i * 4 + 3]);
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
            if (to == typeof(Spread<Vector4>))
            {
                return from == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToVector4Converter();
        }
    }
}
