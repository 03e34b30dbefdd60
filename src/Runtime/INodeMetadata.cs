using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Contains basic info on nodes that can be created in the editor runtime. It further
    /// declares which patch type the node is compatible to (on, zero, thinet, etc). As
    /// this interface avoid any heavy weight stuff, it is save to call each time a new
    /// patch is loaded from a document model.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface INodeMetadata
    {
        /// <summary>
        /// Primary name of node as shown in node list(s)
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Primary category the node should be listed in
        /// </summary>
        string Category { get; }

        /// <summary>
        /// Secondary Category of node. Should be omitted for nodes that are not part
        /// in any larger set.
        /// </summary>
        string SubCategory { get; }

        /// <summary>
        /// Unique system name of node. It may be used by code - avoid fancy signs and
        /// stuff. Default so simply the name if not specified in attribute.
        /// </summary>
        string SystemName { get; }

        /// <summary>
        /// Optional, preferably concatenation of author names
        /// </summary>
        string Author { get; }

        /// <summary>
        /// Optional search tags - split with spaces
        /// </summary>
        string[] Tags { get; }

        /// <summary>
        /// Optional help string
        /// </summary>
        string Help { get; }

        /// <summary>
        /// Developer defined patch type
        /// </summary>
        Type PatchType { get; }

        /// <summary>
        /// Creates the node instance when the node is added.
        /// </summary>
        INodeBuilder NodeBuilder { get; }

        /// <summary>
        /// False hides the node from lists without removing its metadata.
        /// </summary>
        bool ShowInList { get; }

        string HeaderKey { get; }

        /// <summary>
        /// True marks the node to run regardless of anything else.
        /// </summary>
        bool AlwaysRun { get; }

        /// <summary>
        /// Attributes beyond the standard fields.
        /// </summary>
        IReadOnlyList<Attribute> AdditionalAttributes { get; }
    }
}
