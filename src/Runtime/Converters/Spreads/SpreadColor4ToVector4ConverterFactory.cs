/*
 * Turns a spread of colours into a spread of four-component vectors, element by element. The
 * factory accepts only that exact pair of types. Each created converter keeps its own output
 * spread, which it resizes and refills on every call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public partial class SpreadColor4ToVector4ConverterFactory : ITypeConverterFactory
    {
        private partial class SpreadColor4ToVector4Converter : ITypeConverter
        {
            /// <summary>
            /// The output spread is reused across calls.
            /// </summary>
            Spread<Vector4> spf = new Spread<Vector4>();
            public object Convert(object from)
            {
                var inputSpread = (Spread<Color4>)from;
                // The output is sized first so that it has as many slices as the input, which lets
                // the loop write buffTo at every index it reaches.
                spf.SliceCount = inputSpread.SliceCount;
                var buffFrom = inputSpread.Buffer;
                var buffTo = spf.Buffer;
                for (int i = 0; i < inputSpread.SliceCount; i++)
                {
                    // Red, green, blue and alpha become X, Y, Z and W.
                    buffTo[i] = buffFrom[i].ToVector4();
                }
                return spf;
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

        /// <summary>
        /// The only accepted pair is Spread&lt;Color4&gt; to Spread&lt;Vector4&gt;.
        /// </summary>
        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<Color4>))
            {
                return to == typeof(Spread<Vector4>);
            }
            return false;
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            // The pair is not checked here, and each call makes a new converter with its own
            // output spread.
            return new SpreadColor4ToVector4Converter();
        }
    }
}
