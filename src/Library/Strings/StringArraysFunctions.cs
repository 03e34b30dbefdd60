/*
 * Provides static string operators that join lists with a separator and split a string into lines
 * or into single characters. A null list or string gives an empty string or an empty array instead
 * of throwing. The params overload of Join does not check its array for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Collections;

using SharpDX;

namespace SeldaVik.Library.Strings
{
	[FunctionLibrary("StringFunctions")]
	[ComVisible(false)]
	public class StringArraysFunctions
	{
		[Metadata("flt.library.base.string.joinaggregate",
		          "Join", "String", SubCategory = "Aggregate",
		          Author = "Seldavik",
				  Help = "")]
		[Operator]
		public static string Join(IReadOnlyList<string> input, string separator = "")
		{
			// A null list returns "". Null elements are joined as empty strings.
			return input == null ? "" :
				string.Join(separator, input);
		}
		
		[Metadata("flt.library.base.string.joinaggregatelines",
		          "Join", "String", SubCategory = "Aggregate.Lines",
		          Author = "Seldavik",
				  Help = "")]
		[Operator]
		public static string AsLines(IReadOnlyList<string> input)
		{
			// Lines are joined with CRLF. For example, ["a","b"] becomes "a\r\nb", which
			// SplitLines turns back into the same two entries.
			return input == null ? "" :
				string.Join("\r\n", input);
		}
		
		/// <summary>
		/// Because the split uses StringSplitOptions.None, empty lines are kept. For example,
		/// "a\n\nb" gives three entries, and a trailing line break gives a trailing "".
		/// </summary>
		[Metadata("flt.library.base.string.splitaggregatelines",
		          "Split", "String", SubCategory = "Lines",
		          Author = "Seldavik",
				  Help = "")]
		[Operator]
		public static string[] SplitLines(string input)
		{
			// A CRLF pair is treated as one line break; a lone CR or LF also ends a line.
			return input == null ? new string[]{} :
				input.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
		}

		
		[Metadata("flt.library.base.string.split",
				  "Split", "String", SubCategory = "",
		          Author = "Seldavik",
				  Help = "")]
		[Operator]
		public static void SplitLines(string input, ref Spread<string> output)
		{
			// Each char becomes its own one-character string, so "ab" gives ["a","b"]. A null
			// input gives an empty sequence.
			output.AssignFrom((input ?? "").ToCharArray().Select(c => new string(c, 1)).ToList());
		}
		
		[Metadata("flt.library.base.string.join",
		          "Join", "String", SubCategory = "",
		          Author = "Seldavik",
				  HeaderKey = "LambdaProcessor")]
		[Operator]
		public static string Join([Default("")] string separator, params string[] inputs)
		{
			// The separator goes only between entries: separator "-" with inputs a, b, c gives
			// "a-b-c". A null entry or a null separator appends nothing.
			var builder = new StringBuilder();
			
			for (int i = 0; i < inputs.Length; i++)
			{
				if (i > 0) builder.Append(separator);
				
				builder.Append(inputs[i]);
			}
			
			return builder.ToString();
		}
	}
}
