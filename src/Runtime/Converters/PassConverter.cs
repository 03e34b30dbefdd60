/*
 * An identity converter that returns its input object unchanged, reporting the fixed message and
 * warning flag that the caller chose.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Runtime.Converters
{
    [ComVisible(false)]
    public class PassConverter : ITypeConverter
    {
        private readonly string message;
        private readonly bool warning;
        public PassConverter(string message, bool warning = false)
        {
            // A null message is rejected, so WarnMessage never returns null; an empty string is
            // still allowed.
            if (message == null) throw new ArgumentNullException("message");
            this.message = message;
            this.warning = warning;
        }

        public object Convert(object from)
        {
            return from;
        }

        public bool Warning => warning;

        public string WarnMessage => message;
    }
}
