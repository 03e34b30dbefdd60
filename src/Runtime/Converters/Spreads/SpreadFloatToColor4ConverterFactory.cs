/*
 * Packs a flat Spread of floats into a Spread of SharpDX Color4 values, reading four consecutive
 * floats as red, green, blue and alpha. It matches only Spread<float> to Spread<Color4>, and each
 * converter reuses one output spread. Every colour but the last is written through the raw
 * buffers; the last goes through the spreads' indexers.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadFloatToColor4ConverterFactory : ITypeConverterFactory
    {
        private class SpreadFloatToColor4Converter : ITypeConverter
        {
            Spread<Color4> outputSpread = new Spread<Color4>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<float>)from;
                // Rounds the colour count up: 8 floats give 2 colours, 10 give 3.
                var outputCount = ((inputSpread.SliceCount / 4));
                if ((inputSpread.SliceCount % 4) != 0)
                {
                    outputCount++;
                }
                outputSpread.SliceCount = outputCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = outputSpread.Buffer;
                // Stops one short of the count because the final colour is written separately
                // below.
                for (int i = 0; i < outputCount -1; i++)
                {
                    buffTo[i] = new Color4(buffFrom[i*4],buffFrom[i*4+1],buffFrom[i*4+2],buffFrom[i*4+3]);
                }
                if (outputCount > 0)
                {
                    // Skipped with zero input floats, where outputCount is 0.
                    var i = outputCount - 1;
                    // Here i is the last colour index; with 8 floats i is 1, and the colour reads
                    // floats 4 to 7.
                    outputSpread[i] = new Color4(inputSpread[i * 4], inputSpread[i*4+1], inputSpread[i*4+2], inputSpread[i*4+3]);
                }

                return outputSpread;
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
            if (to == typeof(Spread<Color4>))
            {
                return from == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadFloatToColor4Converter();
        }
    }
}
