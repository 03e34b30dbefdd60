using SeldaVik.API;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Defines a runtime wrapper for a node in a patch file. It may expose
    /// user custom content and provide an instance of the node itself.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface INode
    {
        /// <summary>
        /// The patch that contains this node.
        /// </summary>
        IPatch ParentPatch { get; }

        INodeMetadata Metadata { get; }

        /// <summary>
        /// Settable, so content can be replaced. ContentChanged reports the change.
        /// </summary>
        IContent InnerContent { get; set; }

        INodeInstance NodeInstance { get; }

        /// <summary>
        /// The stable identity of the node, while Name and Title may change.
        /// </summary>
        Guid Id { get; }

        string Name { get; }

        string Title { get; }

        float PositionX { get; }

        float PositionY { get; }

        IReadOnlyList<IPin> Pins { get; }

        /// <summary>
        /// Raised after a name change.
        /// </summary>
        event EventHandler Renamed;
        event EventHandler ContentChanged;
    }
}
