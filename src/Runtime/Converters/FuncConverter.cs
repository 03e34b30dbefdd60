/*
 * Adapts a caller-supplied Func<TSource, TDest> to the converter factory interface. The factory
 * accepts only the exact pair typeof(TSource) to typeof(TDest), and each CreateConverter call
 * builds a new inner FuncConverter that shares the same delegate, warning flag and message.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class FuncConverterFactory<TSource, TDest> : ITypeConverterFactory
    {
        private readonly Func<TSource, TDest> convertFunc;
        private readonly bool warn;
        private readonly string msg;
        public FuncConverterFactory(Func<TSource, TDest> func, bool warning = false, string message  = "")
        {
            this.convertFunc = func;
            this.warn = warning;
            this.msg = message;
        }
        #region ITypeConverterFactory
        public bool CanConvert(Type from, Type to)
        {
            // Exact equality is required, so a subtype of TSource or a supertype of TDest is not
            // accepted.
            return from == typeof(TSource) && to == typeof(TDest);
        }

        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FuncConverter<TSource, TDest>(convertFunc, warn, msg);
        }
        #endregion

        #region Inner converter object
        private class FuncConverter<TFrom, TTo> : ITypeConverter
        {
            private readonly Func<TFrom, TTo> convertFunc;
            private readonly bool warning;
            private readonly string message;

            public FuncConverter(Func<TFrom, TTo> func, bool warning, string message)
            {
                this.convertFunc = func;
                this.warning = warning;
                this.message = message;
            }

            public object Convert(object from)
            {
                // The cast throws InvalidCastException for an input of the wrong type, and a null
                // input throws when TFrom is a non-nullable value type.
                return convertFunc((TFrom)from);
            }

            public bool Warning => warning;
            public string WarnMessage => message;
        }
        #endregion
    }
}
