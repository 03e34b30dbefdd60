/*
 * Fluent helpers that store optional attributes in a parameter's Metadata and return the same
 * parameter, so calls can be chained. The choice helpers set two attributes together: a StringType
 * marker and a StringOptions that supplies the key/value pairs.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.API
{
    [ComVisible(false)]
	public static class ParameterExtensionMethods
	{
		public static INodeParameter<bool> SetBoolBehaviour(this INodeParameter<bool> parameter, BoolBehaviour behaviour)
		{
			parameter.Metadata.SetOptionalAttribute(behaviour);
			return parameter;
		}

		public static INodeParameter<string> SetStringType(this INodeParameter<string> parameter, StringType stringType)
		{
			parameter.Metadata.SetOptionalAttribute(stringType);
			return parameter;
		}

		public static INodeParameter<string> SetFileFilter(this INodeParameter<string> parameter, string filter)
		{
			var a = new FileFilterAttribute(filter);
			parameter.Metadata.SetOptionalAttribute(a);
			return parameter;
		}

		public static INodeParameter<string> SetFileFilter(this INodeParameter<string> parameter, params Tuple<string, string>[] filters)
		{
			// Flattens the pairs into one pipe-separated filter string. For example,
			// ("Text","*.txt") and ("All","*.*") become "Text|*.txt|All|*.*".
			var fqString = string.Join("|", filters.Select(f => f.Item1 + "|" + f.Item2));
			return parameter.SetFileFilter(fqString);
		}

		public static INodeParameter<string> SetAsChoice(this INodeParameter<string> parameter, Func<string[]> choicesFunc)
		{
			// choicesFunc runs whenever StringOptions invokes the wrapper, not at this call, so
			// the list can change later. Each string becomes a pair whose key and value are both
			// that string.
			var opts = new StringOptions(() =>
			{
				var strs = choicesFunc();
				var result = new Tuple<string, string>[strs.Length];
				for (int i = 0; i < strs.Length; i++)
				{
					result[i] = new Tuple<string, string>(strs[i], strs[i]);
				}

				return result;
			});
			parameter.Metadata.SetOptionalAttribute(StringType.Choice);
			parameter.Metadata.SetOptionalAttribute(opts);
			return parameter;
		}

		public static INodeParameter<string> SetAsKeyedChoice(this INodeParameter<string> parameter, Func<Tuple<string, string>[]> choicesFunc)
		{
			var opts = new StringOptions(choicesFunc);
			// Here the caller supplies the pairs directly, so the key and the displayed value can
			// differ.
			parameter.Metadata.SetOptionalAttribute(StringType.KeyedChoice);
			parameter.Metadata.SetOptionalAttribute(opts);
			return parameter;
		}

		public static INodeParameter<T> SetLimit<T>(this INodeParameter<T> parameter, T minimumValue, T maximumValue)
		{
			// Both bounds go into a single Limit<T> range stored as one attribute.
			var limit = Limit<T>.Range(minimumValue, maximumValue);
			parameter.Metadata.SetOptionalAttribute(limit);
			return parameter;
		}
	}
}
