using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Core
{
    /// <summary>
    /// Extension methods for ITypeConverterFactory
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class TypeConverterFactoryExtensionMethods 
    {
        /// <summary>
        /// Get the priority of this type converter factory
        /// </summary>
        public static TypeConverterFactoryPriority Priority(this ITypeConverterFactory typeConverterFactory) 
        {
            // Reads the priority from an attribute on the factory's runtime type, falling back to
            // ConverterFactoryPriorityAttribute.Default.
            return typeConverterFactory.GetType().GetAttributeOrDefault(ConverterFactoryPriorityAttribute.Default
                ).Priority;
        }
    }
}
