/*
 * Wraps a nested root patch as a node. The factory creates the patch when the node is constructed,
 * AssignContainer connects it to its parent container, and the patch is evaluated whenever the
 * node is.
 */
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime;
using System.Runtime.InteropServices;

namespace SeldaVik.Graph.Model.Root
{
    [RootPatchNode(Name = "SubPatch", Category = "Patches", SystemName = "flt.automaton.rootpatch", Header = "Patch")]
    [ComVisible(false)]
    public class RootSubPatchNodeInstance : IRootNodeInstance, IPatchInstance
    {
        readonly IRootPatchFactory rootPatchFactory;

        public IPatch Patch
        {
            get { return patch; }
        }

        public RootSubPatchNodeInstance(IGlobalNodeLister nodeLister, IRootPatchFactory rootPatchFactory)
        {
            this.rootPatchFactory = rootPatchFactory;
            this.patch = this.rootPatchFactory.Create();
        }
        private IRootNodeContainer container;
        private RootPatch patch;


        #region IRootNodeInstance Members

        public void Evaluate()
        {
            // Evaluation is passed on to the nested patch, which runs whichever evaluator it has
            // selected.
            patch.Evaluate();
        }

        #endregion

        #region IRootNodeInstance Members


        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // ParentContainer is set before Initialize; RootPatch.CreateNode reads it to give
            // inlet nodes the parent's pin factory.
            patch.ParentContainer = this.container;
            patch.Initialize(this.container.Context);
        }

        #endregion

        #region INodeInstance Members

        public void Initialize()
        {
            
        }

        #endregion
    }
}
