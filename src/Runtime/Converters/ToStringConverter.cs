/*
 * Converts any object to its string form and reports a warning flag and message supplied by the
 * caller.
 */
using SeldaVik.Core;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class ToStringConverter : ITypeConverter
    {
        private readonly string message;
        private readonly bool warning;

        public ToStringConverter(string message, bool warning = false)
        {
            // The message is required, though it may be empty.
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            this.message = message;
            this.warning = warning;
        }

        public object Convert(object from)
        {
            // A null input throws NullReferenceException here, since ToString is called on it
            // directly.
            return from.ToString();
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
