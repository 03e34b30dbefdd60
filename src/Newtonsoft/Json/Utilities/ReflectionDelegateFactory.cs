using System;
#if !NET20
using LinqError = System.NotSupportedException;
using System.Linq.Expressions;
#endif

namespace Newtonsoft.Json.Utilities
{
    internal delegate T Creator<T>();
}
