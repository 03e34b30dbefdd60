/*
 * Try-pattern lookup of a factory function that produces a default object for a type.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IFriendlyDefaultProvider
    {
        bool TryGetProvider(Type type, out Func<object> provideFriendlyFunc);
    }
}
