using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A patch file in the runtime - may contain other patch files.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IPatch
    {
        /// <summary>
        /// The unique patch id. ParentPatch links nested patches into a tree.
        /// </summary>
        System.Guid Id { get; }

        /// <summary>
        /// Null for a top-level patch.
        /// </summary>
        IPatch ParentPatch { get; }

        IReadOnlyList<INode> Nodes { get; }

        IReadOnlyList<ILink> Links { get; }

        /// <summary>
        /// These events carry their source along with the item.
        /// </summary>
        event System.EventHandler<SourcedEventArgs<INode>> NodeAdded;
        event System.EventHandler<SourcedEventArgs<INode>> NodeRemoved;
        event System.EventHandler<SourcedEventArgs<ILink>> LinkAdded;
        event System.EventHandler<SourcedEventArgs<ILink>> LinkRemoved;

        /// <summary>
        /// Pair each RegisterListener call with UnregisterListener.
        /// </summary>
        void RegisterListener(IPatchListener listener);

        void UnregisterListener(IPatchListener listener);

        /// <summary>
        /// Reports whether a parameter has been exposed.
        /// </summary>
        bool IsExposed(INodeParameter nodeParameter);

        /// <summary>
        /// Exposes a node's parameter on the patch.
        /// </summary>
        void ExposeParameter(INode node, INodeParameter rp);
    }

    /// <summary>
    /// Runtime instance of a patch. Initialize prepares it for use.
    /// </summary>
    [ComVisible(false)] // not visible to COM components
    public interface IPatchInstance
    {
        IPatch Patch { get; }

        void Initialize();
    }
}
