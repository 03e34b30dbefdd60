/*
 * Converts a Spread of one reference type into a Spread of another by casting each item with the
 * as operator. CanConvert accepts only pairs of Spread<> types where the source item type is a
 * class and the target item type is a class or interface that IsCastable approves. CreateConverter
 * then closes the generic converter over those item types through reflection. Each converter
 * instance reuses one output spread for all its calls.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SeldaVik.Core.Reflection;
using SharpDX;

namespace SeldaVik.Runtime.Converters.Spreads
{
    /// <summary>
    /// Native Spread Cast Converter.
    /// Uses natrive C# cast feature to convert all items in a Spread.
    /// Inszance created to the signle type of T to T conversion.
    /// </summary>
    [ComVisible(false)]
    [ConverterFactoryPriority(TypeConverterFactoryPriority.Low)]
    public class SpreadInnerTypeAssignConverterFactory : ITypeConverterFactory
    {
        public class SpreadInnerTypeAssignConverter<TSource, TDest> : ITypeConverter
            where TSource : class
            where TDest : class
        {

            /// <summary>
            /// Reused on every call, so each Convert returns this same object and overwrites
            /// whatever the previous call left in it.
            /// </summary>
            private Spread<TDest> outputSpread = new Spread<TDest>();

            public object Convert(object from)
            {
                var fromSpread = (Spread<TSource>)from;

                // The output count is set before its buffer is fetched, so outBuffer is read for
                // the new size.
                outputSpread.SliceCount = fromSpread.SliceCount;

                var fromBuffer = fromSpread.Buffer;
                var outBuffer = outputSpread.Buffer;

                for (int i = 0; i < fromSpread.SliceCount; ++i)
                    outBuffer[i] = fromBuffer[i] as TDest;

                return outputSpread;
            }

            public bool Warning
            {
                get { return false; }
            }

            public string WarnMessage
            {
                get { return "Cast converter"; }
            }

        }

        public bool CanConvert(Type from, Type to)
        {
            // Both types must be constructed from Spread<>; for example, Spread<string> to
            // Spread<int[]> passes this check, but Spread<string> to a List<object> does not.
            if (!from.IsGenericType
                || !to.IsGenericType
                || from.GetGenericTypeDefinition() != typeof(Spread<>)
                || to.GetGenericTypeDefinition() != typeof(Spread<>))
                return false;

            var innerTypeFrom = from.GetGenericArguments()[0];
            var innerTypeTo = to.GetGenericArguments()[0];

            // Value-type item types fall through to false, because this converter only casts
            // references.
            if (innerTypeFrom.IsClass && innerTypeTo.IsClassOrInterface())
                return innerTypeTo.IsCastable(innerTypeFrom);

            return false;
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            var innerTypeFrom = from.GetGenericArguments()[0];
            var innerTypeTo = to.GetGenericArguments()[0];

            // Relies on CanConvert having accepted the pair. MakeGenericType checks the class
            // constraints on both item types.
            return (ITypeConverter)Activator.CreateInstance(typeof(SpreadInnerTypeAssignConverter<,>).MakeGenericType(innerTypeFrom, innerTypeTo));
        }
    }
}
