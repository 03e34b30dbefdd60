using System;
using System.Text;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Interface
{
    /// <summary>
    /// Data provider that converts incoming data to an output type using an
    /// ITypeConverter.
    /// </summary>
    /// <typeparam name="T">Output type.</typeparam>
    [ComVisible(false)]
    public class ConverterValueProvider<T> : ISinkDataProvider<T>
    {
        /// <summary>
        /// Reads and converts the source pin's raw value on every read; nothing is cached.
        /// </summary>
        private readonly IDataSourcePinInstance pin;
        private readonly ITypeConverter converter;

        public ConverterValueProvider(IDataSourcePinInstance pin, ITypeConverter converter)
        {
            this.pin = pin;
            this.converter = converter;
        }

        #region ISinkDataProvider Members

        public T Value
        {
            // Throws InvalidCastException when the converter's result is not a T. Casting a null
            // result to a value type T throws NullReferenceException.
            get { return (T)converter.Convert(this.pin.RawValue); }
        }

        #endregion
    }
}
