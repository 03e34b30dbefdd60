/*
 * Factory methods that pair a to-text delegate with a from-text delegate for primitive types,
 * Guid, and float and double arrays. Each call returns a new StringSerializer. Float and double
 * text uses the invariant culture, so the decimal separator is always "." on any machine. The
 * integer and byte parsers use the current culture. The array serializers are built on the scalar
 * ones.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Serialization
{
    [ComVisible(false)]
    public static class NativeSerializers
    {
        public static StringSerializer<string> StringToString()
        {
            return new StringSerializer<string>(
                s => s,
                s => s);
        }

        public static StringSerializer<byte> ByteToString()
        {
            // byte.Parse throws OverflowException for values outside 0 to 255, such as "300", and
            // FormatException for non-numeric text.
            return new StringSerializer<byte>(
                b => b.ToString(),
                s => byte.Parse(s));
        }

        public static StringSerializer<short> ShortToString()
        {
            return new StringSerializer<short>(
                i => i.ToString(),
                s => short.Parse(s));
        }

        public static StringSerializer<int> IntToString()
        {
            return new StringSerializer<int>(
                i => i.ToString(),
                s => int.Parse(s));
        }

        public static StringSerializer<uint> UIntToString()
        {
            return new StringSerializer<uint>(
                i => i.ToString(),
                s => uint.Parse(s));
        }

        public static StringSerializer<float> FloatToString()
        {
            return new StringSerializer<float>(
                f => f.ToString(CultureInfo.InvariantCulture),
                s => float.Parse(s, CultureInfo.InvariantCulture));
        }

        public static StringSerializer<double> DoubleToString()
        {
            return new StringSerializer<double>(
                f => f.ToString(CultureInfo.InvariantCulture),
                s => double.Parse(s, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Booleans are written as "1" or "0". On read, any integer above zero counts as true, so
        /// "2" gives true and "-1" gives false, while "true" throws FormatException from int.Parse.
        /// </summary>
        public static StringSerializer<bool> BoolToString()
        {
            return new StringSerializer<bool>(
                b => b ? "1" : "0",
                s => int.Parse(s) > 0);
        }

        /// <summary>
        /// The Guid constructor accepts the standard text forms, and ToString writes the hyphenated
        /// form. Malformed text throws FormatException.
        /// </summary>
        public static StringSerializer<Guid> GuidToString()
        {
            return new StringSerializer<Guid>(
                s => s.ToString(),
                s => new Guid(s)
                );
        }

        #region Serialize float[], double[]

        public static StringSerializer<float[]> FloatArrayToString()
        {
            // Reuses the scalar float serializer so each element is written and read in the
            // invariant culture, the same as a single float.
            var sf = FloatToString();

            // Elements are joined with ";", so {1.5f, 2f} becomes "1.5;2", and a null array is
            // written as "". On read, "" splits into one empty item, and float.Parse throws on
            // that item.
            return new StringSerializer<float[]>(
                fa => fa == null ? "" : string.Join(";", fa.Select(fi => sf.SerializeFunction(fi)).ToArray()),
                s => s.Split(';').Select(si => sf.DeserializeFunction(si)).ToArray()
            );
        }

        public static StringSerializer<double[]> DoubleArrayToString()
        {
            var sf = DoubleToString();

            // Same scheme as the float array, using double precision text for each element.
            return new StringSerializer<double[]>(
                fa => fa == null ? "" : string.Join(";", fa.Select(fi => sf.SerializeFunction(fi)).ToArray()),
                s => s.Split(';').Select(si => sf.DeserializeFunction(si)).ToArray()
            );
        }

        #endregion
    }
}
