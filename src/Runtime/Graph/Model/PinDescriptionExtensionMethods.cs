/*
 * Generic wrappers over PropertyMetadata's optional attributes, which are looked up by Type. The
 * type argument serves as the key, and WithOptionalAttribute returns the same metadata for
 * chaining.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph.Model
{
	[ComVisible(false)]
	public static class PinDescriptionExtensionMethods
	{
		public static bool HasOptionalAttribute<TAttribute>(this PropertyMetadata description)
		{
			return description.HasOptionalAttribute(typeof(TAttribute));
		}

		public static TAttribute GetOptionalAttribute<TAttribute>(this PropertyMetadata description)
		{
			// A direct cast, so a stored object of another type throws InvalidCastException
			// instead of returning a default.
			return (TAttribute)description.GetOptionalAttribute(typeof(TAttribute));
		}

		public static PropertyMetadata WithOptionalAttribute<TAttribute>(this PropertyMetadata description, TAttribute attribute)
		{
			description.SetOptionalAttribute(attribute);
			return description;
		}
	}
}
