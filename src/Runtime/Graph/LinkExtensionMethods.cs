using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
	[ComVisible(false)]
	public static class LinkExtensionMethods
	{
		/// <summary>
		/// True when the pin is either end of the link.
		/// </summary>
		public static bool Contains(this ILink link, IPin pin)
		{
			return link.Source == pin || link.Sink == pin;
		}
	}
}
