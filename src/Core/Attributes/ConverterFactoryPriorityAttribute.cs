using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Attributes
{
    /// <summary>
    /// Priority of a type converter factory; a factory without it has Default.
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConverterFactoryPriorityAttribute : Attribute
    {
        public static readonly ConverterFactoryPriorityAttribute Default = new ConverterFactoryPriorityAttribute(TypeConverterFactoryPriority.Default);

        public TypeConverterFactoryPriority Priority { get; private set; }

        public ConverterFactoryPriorityAttribute(TypeConverterFactoryPriority priority)
        {
            Priority = priority;
        }
    }
}
