/*
 * Converts a Spread of bools to a Spread of floats slice by slice, true to 1 and false to 0, for
 * exactly that pair of types. CreateConverter does not check the types, and each converter reuses
 * one output spread across calls.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadBoolToFloatConverterFactory : ITypeConverterFactory
    {
        private class SpreadBoolToFloatConverter : ITypeConverter
        {
            /// <summary>
            /// Returned from every call, so a caller holding an earlier result sees it overwritten
            /// by the next conversion.
            /// </summary>
            Spread<float> spf = new Spread<float>();
            public object Convert(object from)
            {
                var spb = (Spread<bool>)from;
                // Sized to the input before its buffer is taken, since the loop writes SliceCount
                // entries into that buffer.
                spf.SliceCount = spb.SliceCount;
                var bufb = spb.Buffer;
                var buff = spf.Buffer;
                for (int i = 0; i < spf.SliceCount; i++)
                {
                    buff[i] = bufb[i]? 1.0f : 0.0f;
                }
                return spf;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return ""; }
            }
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<bool>))
            {
                return to == typeof(Spread<float>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            return new SpreadBoolToFloatConverter();
        }
    }
}
