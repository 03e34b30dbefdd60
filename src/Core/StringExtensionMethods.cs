/*
 * Turns a camel-case or digit-mixed string into space-separated words with an upper-case first
 * letter.
 */
using System;
using System.Linq;
using System.Text;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class StringExtensionMethods
    {
        public static string SpaceCamelCap(this string s) 
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            // The extra 5 is only an initial buffer size; the builder grows as needed.
            var sb = new StringBuilder(s.Length + 5);

            if (s.Length > 0) {
                sb.Append(Char.ToUpper(s[0]));
            }

            char p = s[0];
            for (int i = 1; i < s.Length; i++)
            {
                var c = s[i];
                // A space goes in at each digit/non-digit boundary and before each upper-case
                // letter. For example, "myValue2X" gives "My Value 2 X" and "ABC" gives "A B C".
                if (Char.IsNumber(p) && !Char.IsNumber(c) || Char.IsNumber(c) && !Char.IsNumber(p))
                {
                    sb.Append(" ");
                }
                else if (Char.IsUpper(c))
                {
                    sb.Append(" ");
                }
                sb.Append(c);
                p = c;
            }
            return sb.ToString();
        }
    }
}
