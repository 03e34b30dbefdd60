/*
 * Converts a Spread<RectangleF> into a Spread<ViewportF>, building each viewport with the
 * ViewportF(RectangleF) constructor from SharpDX. CanConvert accepts only that exact pair.
 * CreateConverter returns a fresh converter that keeps one output spread and returns it on every
 * call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SharpDX;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters.Spreads
{
    [ComVisible(false)]
    public class SpreadRectangleToViewportConverterFactory : ITypeConverterFactory
    {
        private class Converter : ITypeConverter
        {
            /// <summary>
            /// Reused on every call, so callers that keep a result see it overwritten by the next
            /// conversion.
            /// </summary>
            Spread<ViewportF> outputSpread = new Spread<ViewportF>();

            public object Convert(object from)
            {
                var spread = (Spread<RectangleF>)from;
                // Sized to match the input before the output buffer is read, so the buffer is
                // fetched for the new count.
                outputSpread.SliceCount = spread.SliceCount;

                RectangleF[] ipt = spread.Buffer;
                ViewportF[] opt = outputSpread.Buffer;
                for (int i = 0; i < outputSpread.SliceCount; i++)
                    opt[i] = new ViewportF(ipt[i]);

                return outputSpread;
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

        /// <summary>
        /// Ignores its type arguments, so it relies on CanConvert having accepted the pair.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter();
        }

        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(Spread<RectangleF>))
            {
                return to == typeof(Spread<ViewportF>);
            }
            return false;
        }
    }
}
