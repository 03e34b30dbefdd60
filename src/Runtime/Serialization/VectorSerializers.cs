/*
 * Text serializers for the vector, rectangle and colour types. Components are joined with ";" in
 * the invariant culture. On read, a missing component wraps back to earlier ones by index modulo
 * the count. So "5" read as a Vector3 gives (5,5,5), and "1;2" read as a Vector4 gives (1,2,1,2).
 * Float components that fail to parse become 0, so "a;2" gives a Vector2 of (0,2). Integer
 * rectangles, in contrast, throw on bad text.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;

namespace SeldaVik.Runtime.Serialization
{
    [ComVisible(false)]
    public static class VectorSerializers
    {
        /// <summary>
        /// Any parse failure, including null or empty text, yields 0 instead of throwing. Malformed
        /// input therefore still produces a value.
        /// </summary>
        static float ParseInvariant(string f)
        {
            try
            {
                return float.Parse(f, CultureInfo.InvariantCulture);
            }
            catch
            {
                return (float)0.0;
            }
        }

        static string ToInvariant(float f)
        {
            return f.ToString(CultureInfo.InvariantCulture);
        }

        public static StringSerializer<SharpDX.Vector2> Vector2ToString()
        {
            return new StringSerializer<SharpDX.Vector2>(
                v => ToInvariant(v.X) + ";" + ToInvariant(v.Y),
                s => { var elem = s.Split(";". ToCharArray()); 
                       // With one component, 1 % 1 is 0, so Y repeats X. With two or more, the
                       // index points at the second component as written.
                       return new SharpDX.Vector2(ParseInvariant(elem[0]), ParseInvariant(elem[1 % elem.Length])); }
            );
        }

        public static StringSerializer<SharpDX.Vector3> Vector3ToString()
        {
            return new StringSerializer<SharpDX.Vector3>(
                v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";" + ToInvariant(v.Z),
                s => { var elem = s.Split(";". ToCharArray()); 
                       return new SharpDX.Vector3(ParseInvariant(elem[0]), ParseInvariant(elem[1 % elem.Length]), ParseInvariant(elem[2 % elem.Length])); }
            );
        }

        public static StringSerializer<SharpDX.Vector4> Vector4ToString()
        {
            return new StringSerializer<SharpDX.Vector4>(
                v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";" + ToInvariant(v.Z) + ";" + ToInvariant(v.W),
                s => { var elem = s.Split(";". ToCharArray()); 
                       return new SharpDX.Vector4(
                           ParseInvariant(elem[0]), 
                           ParseInvariant(elem[1 % elem.Length]), 
                           ParseInvariant(elem[2 % elem.Length]),
                           ParseInvariant(elem[3 % elem.Length])); }
            );
        }

        public static StringSerializer<SharpDX.RectangleF> RectangleFToString()
        {
            return new StringSerializer<SharpDX.RectangleF>(
                v => ToInvariant(v.X) + ";" + ToInvariant(v.Y) + ";" + ToInvariant(v.Width) + ";" + ToInvariant(v.Height),
                s => { var elem = s.Split(";". ToCharArray()); 
                       return new SharpDX.RectangleF(
                           ParseInvariant(elem[0]), 
                           ParseInvariant(elem[1 % elem.Length]), 
                           ParseInvariant(elem[2 % elem.Length]),
                           ParseInvariant(elem[3 % elem.Length])); }
            );
        }

        public static StringSerializer<SharpDX.Rectangle> RectangleToString()
        {
            return new StringSerializer<SharpDX.Rectangle>(
                v => v.X.ToString() + ";" + v.Y.ToString() + ";" + v.Width.ToString() + ";" + v.Height.ToString(),
                s => { var elem = s.Split(";". ToCharArray());
                       // int.Parse is not wrapped in a catch and uses the current culture. "1;x"
                       // throws FormatException, and so does "", where a float type would give
                       // zeros.
                       return new SharpDX.Rectangle(
                           int.Parse(elem[0]),
                           int.Parse(elem[1 % elem.Length]),
                           int.Parse(elem[2 % elem.Length]),
                           int.Parse(elem[3 % elem.Length])); }
                );
        }

        public static StringSerializer<SharpDX.Color4> Color4ToString()
        {
            return new StringSerializer<SharpDX.Color4>(
                v => ToInvariant(v.Red) + ";" + ToInvariant(v.Green) + ";" + ToInvariant(v.Blue) + ";" + ToInvariant(v.Alpha),
                s =>
                {
                    int i;
                    // A string that parses as a whole integer goes to the packed Color4(int)
                    // constructor. So "5" is not spread across four channels, while "0.5" fails
                    // this test and becomes (0.5,0.5,0.5,0.5) below.
                    if (int.TryParse(s, out i))
                    {
                       return new SharpDX.Color4(i);
                    }

                    var elem = s.Split(";".ToCharArray());
                    // Channel order on read matches the write order, red, green, blue and then
                    // alpha.
                    return new SharpDX.Color4(ParseInvariant(elem[0]),
                       ParseInvariant(elem[1%elem.Length]),
                       ParseInvariant(elem[2%elem.Length]),
                       ParseInvariant(elem[3%elem.Length]));
                });
           
        }
    }
}
