/*
 * Adapts any object-to-object delegate to ITypeConverter, pairing it with a fixed warning flag and
 * message set once at construction.
 */
using SeldaVik.Core;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class UntypedDelegateConverter : ITypeConverter
    {
        private readonly Func<object, object> converterFunc;
        private readonly string message;
        private readonly bool warning;

        public UntypedDelegateConverter(Func<object, object> converterFunc, string message, bool warning = false)
        {
            // Both the delegate and the message are checked up front, so Convert and WarnMessage
            // never meet a null.
            if (converterFunc == null)
            {
                throw new ArgumentNullException("converterFunc");
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            this.message = message;
            this.warning = warning;
            this.converterFunc = converterFunc;
        }

        public object Convert(object from)
        {
            // The input, null included, goes straight to the delegate, and any exception the
            // delegate throws propagates unchanged.
            return converterFunc(from);
        }

        public bool Warning
        {
            get { return warning; }
        }

        public string WarnMessage
        {
            get { return message; }
        }
    }
}
