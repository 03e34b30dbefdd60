/*
 * Shared string constants for node attributes: an author name and category names, grouped in
 * nested static classes, so a usage reads NodeConstants.Categories.Value. Because they are const,
 * the strings are compiled into each caller's code.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    [ComVisible(false)] // not visible to COM components
    public static class NodeConstants
    {
        public static class Authors
        {
            public const string Seldavik = "Seldavik";
        }

        public static class Categories
        {
            public const string Animation = "Animation";
            public const string Value = "Value";
            public const string String = "String";
            public const string Color = "Color";
            public const string Generic = "Generic";
        }
    }
}
