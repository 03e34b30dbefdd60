/*
 * Creates a node object for a given id from instance creation arguments and returns it untyped.
 */
using SeldaVik.API;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    [ComVisible(false)] // not visible to COM components
    public interface INodeBuilder
    {
        object CreateNode(Guid id, NodeInstanceCreationArguments args);
    }
}
