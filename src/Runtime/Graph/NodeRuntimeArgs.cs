using System.Runtime.InteropServices;
using SeldaVik.API;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// What a node holds once its patch has constructed it: container, instance, parent patch and
    /// the arguments it was created with.
    /// </summary>
    [ComVisible(false)]
    public class NodeRuntimeArgs
    {
        public INodeContainer NodeContainer { get; private set; }
        public INodeInstance NodeInstance { get; private set; }
        public IPatch ParentPatch { get; private set; }
        public NodeInstanceCreationArguments CreationArgs { get; private set; }

        public NodeRuntimeArgs(INodeContainer nodeContainer, INodeInstance nodeInstance, IPatch parentPatch, NodeInstanceCreationArguments creationArgs)
        {
            NodeContainer = nodeContainer;
            NodeInstance = nodeInstance;
            ParentPatch = parentPatch;
            CreationArgs = creationArgs;
        }
    }
}
