/*
 * A parameterless marker attribute with no data of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Scripting
{
    [ComVisible(false)]
    public class EditorOnlyAttribute : Attribute
    {
        public EditorOnlyAttribute()
        {

        }
    }
}
