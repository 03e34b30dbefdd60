/*
 * Converts a read-only list into a spread of the same element type for the runtime's type
 * conversion. CanConvert accepts a pair only when both types are these exact generic definitions
 * with matching type arguments. CreateConverter then builds a private generic converter for that
 * argument by reflection. Each converter fills and returns its one spread on every Convert call.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    /// <summary>
    /// Wraps an IReadOnlyList&lt;T&gt; in a Spread&lt;T&gt; with the same element type.
    /// </summary>
    [ComVisible(false)]
    public class ReadonlyListToSpreadConverterFactory : ITypeConverterFactory
    {

        public bool CanConvert(Type from, Type to)
        {
            // Example: IReadOnlyList<float> to Spread<float> passes, but List<float> to
            // Spread<float> fails, because the source must be the interface type itself.
            if(!from.IsGenericType)
            {
                return false;
            }
            if(from.GetGenericTypeDefinition() != typeof(IReadOnlyList<>))
            {
                return false;
            }
            if (!to.IsGenericType)
            {
                return false;
            }
            if (to.GetGenericTypeDefinition() != typeof(Spread<>))
            {
                return false;
            }
            return from.GetGenericArguments()[0] == to.GetGenericArguments()[0];
        }

        public ITypeConverter CreateConverter(System.Type from, System.Type to)
        {
            // The pair is checked again here and a mismatch throws, so no converter is ever built
            // for an unsupported pair.
            if(!CanConvert(from, to))
            {
                throw new InvalidOperationException("Cannot create converter, CanConvert has not been called to verify that this converter is valid");
            }
            // The element type is taken from the target type, and CanConvert has already made sure
            // it equals the source's.
            return Activator.CreateInstance(typeof(Converter<>).MakeGenericType(to.GenericTypeArguments[0])) as ITypeConverter;
        }
        #region nodebuilding
        private class Converter<T> : ITypeConverter
        {
            /// <summary>
            /// One reused spread per converter, so each call overwrites the previous result.
            /// </summary>
            private Spread<T> spread = new Spread<T>();

            public object Convert(object from)
            {
                // Casting null gives null without throwing, so the null check below still runs.
                var arr = (IReadOnlyList<T>)from;
                // A null list clears the spread to zero slices.
                if (from != null)
                {
                    spread.AssignFrom(arr);
                }
                else
                {
                    spread.SliceCount = 0;
                }
                return spread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Array to scalar"; }
            }
        }
        #endregion nodebuilding
    }
}
