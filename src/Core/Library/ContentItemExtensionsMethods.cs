/*
 * Derives an item's converted-asset path by swapping its extension for .flasset, keeping directory
 * and name.
 */
using System.Runtime.InteropServices;
using Zio;

namespace SeldaVik.Core.Library
{
	[ComVisible(false)]
	public static class ContentItemExtensionsMethods
	{
		public static UPath GetConvertedPath(this ContentItem contentItem)
		{
			return contentItem.Path.ChangeExtension(".flasset");
		}
	}
}
