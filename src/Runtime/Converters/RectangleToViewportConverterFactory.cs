/*
 * Converts a SharpDX.RectangleF into a SharpDX.ViewportF by passing it to the ViewportF
 * constructor. The factory accepts only that exact type pair, and each CreateConverter call
 * returns a new stateless inner converter.
 */
using SeldaVik.Core;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    /// <summary>
    /// Conversion between RectangleF and ViewportF
    /// </summary>
    [ComVisible(false)]
    public class RectangleToViewportConverterFactory : ITypeConverterFactory
    {
        public bool CanConvert(Type from, Type to)
        {
            if (from == typeof(SharpDX.RectangleF)) return to == typeof(SharpDX.ViewportF);
            return false;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // Any other pair throws here instead of producing a converter whose cast would fail
            // later.
            if (!CanConvert(from, to)) throw new InvalidOperationException("Can't create converter, please can CanConvert before");
            return new Converter();
        }

        #region inner converter
        private class Converter : ITypeConverter
        {
            public object Convert(object from)
            {
                // Unboxes the input, so a null value or a value of any other type throws.
                return new SharpDX.ViewportF((SharpDX.RectangleF)from);
            }

            public bool Warning { get { return false; } }

            public string WarnMessage { get { return ""; } }
        }
        #endregion
    }
}
