/*
 * Yields the types allowed, given the types passed in as already chosen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface IGenericConstraint
    {
        IEnumerable<Type> AllowedTypes(params Type[] previousTypes);
    }
}
