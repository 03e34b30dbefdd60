/*
 * Returns an instance for an id and a type, with an overload that also takes a separate state
 * type.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface INodeInstanceProvider
    {
        object GetInstance(System.Guid id, System.Type t);
        object GetInstance(System.Guid id, System.Type tinstance, System.Type tstate);
    }
}
