/*
 * Binds a target object to a reflected MethodInfo, and exposes that MethodInfo again.
 */
using System.Reflection;

namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IMethodAssigner
    {
        void SetMethod(object objectInstance, MethodInfo methodInfo);
        MethodInfo MethodInfo { get; }
    }
}
