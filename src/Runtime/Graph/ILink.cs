/*
 * A link from a source pin to a sink pin, with a link style, a read-only flag and a type
 * converter.
 */
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface ILink
    {
        LinkStyle LinkStyle { get; }
        IPin Source { get; }
        IPin Sink { get; }
        bool IsReadOnly { get; }
        ITypeConverter Converter { get; }
    }
}
