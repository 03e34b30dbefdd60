using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Attributes
{
    /// <summary>
    /// Marks a generic node class that is only listed with its type arguments closed.
    /// </summary>
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ClosedGenericAttribute : Attribute
    {
    }
}
