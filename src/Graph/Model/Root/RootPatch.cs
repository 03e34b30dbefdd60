/*
 * Runs a root patch. For each node added, it builds a runtime container and a pin factory and
 * registers the node with a simple evaluator. On each evaluation it runs either that evaluator or
 * a list evaluator. The simple evaluator is the default; ExecList and ExecListAction switch to the
 * list evaluator and rebuild it from this patch, while ExecSimple switches back. Removing a node
 * unregisters it from the simple evaluator only.
 */
using System;
using System.Reflection;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Model;
using SeldaVik.Runtime.Graph;
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System.Runtime.InteropServices;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Engine.Patch.Evaluation;

namespace SeldaVik.Graph.Model.Root
{
    /// <summary>
    /// An RootPatch is the root patch of the application.
    /// </summary>
    [ComVisible(false)]
    public class RootPatch : AbstractPatch
    {
        /// <summary>
        /// The ID that is shared by all root patches
        /// </summary>
        public static readonly Guid RootPatchId = new Guid("ADAA881B-A806-4961-A963-11141FD59845");

        /// <summary>
        /// Create a new patch.
        /// </summary>
        public RootPatch()
        {
            // Every instance built by this constructor gets the same fixed id from RootPatchId.
            Id = RootPatchId;

            evaluator = new SimplePatchEvaluator<RootNodeContainer>();
            listEvaluator = new PatchEvaluator();

            // The simple evaluator also serves as the recorder.
            recorder = evaluator;
        }

        private SimplePatchEvaluator<RootNodeContainer> evaluator;
        private PatchEvaluator listEvaluator;
        private bool execSimple = true;

        public void ExecSimple()
        {
            execSimple = true;
        }
        public void ExecList()
        {
            execSimple = false;
            // UseTask is false here and true in ExecListAction; apart from that the two methods
            // are the same. Each rebuilds the list evaluator from this patch at the time of the
            // call.
            listEvaluator.UseTask = false;
            listEvaluator.Rebuild(this);
        }

        public void ExecListAction()
        {
            execSimple = false;
            listEvaluator.UseTask = true;
            listEvaluator.Rebuild(this);
        }

        protected override void EarlyEvaluate(INodeContainer node)
        {
            evaluator.Evaluate((RootNodeContainer)node);
        }

        public override bool PinToolTipName
        {
            get { return true; }
        }

        public override bool ShowInputPinsInInspector
        {
            get { return true; }
        }

        public override bool ShowOutputPinsInInspector
        {
            get { return true; }
        }

        public SimplePatchEvaluator<RootNodeContainer> Evaluator
        {
            get { return evaluator; }
        }

        protected override void DoEvaluate()
        {
            // The watched node's container is handed to the evaluator before each run, and it is
            // cleared when no node is watched.
            if (watchedNode != null)
            {
                Node node = (Node)watchedNode;
                evaluator.watchednode = (RootNodeContainer)node.NodeContainer;
            }
            else
            {
                evaluator.watchednode = null;
            }
            // Only one evaluator runs per call, chosen by whichever Exec method was called last.
            if (execSimple)
            {
                evaluator.Evaluate(Context);
            }
            else
            {
                listEvaluator.Evaluate();
            }
        }

        protected override void OnNodeRemoved(object commandSource, Node node)
        {
            evaluator.UnregisterNode(node);
        }

        protected override void CreateNode(Node node, NodeInstanceCreationArguments args)
        {

            RootNodeContainer container = new RootNodeContainer();
            container.SetTitle(args.Metadata.Name);

            var pinfactory = new RootPatchPinFactory();
            pinfactory.SetNode(node);

            // The factory is bound to the node first, because every pin the container creates
            // through the factory is attached to that node.
            container.Construct(node.Id, pinfactory, Context, args);


            NodeRuntimeArgs s = new NodeRuntimeArgs(container, container.Instance, this, args);

            node.Initialize(s);
            var content = container.Instance.GetType().GetCustomAttribute<ContentAttribute>();
            if (content != null)
                node.InnerContent = new NodeContent(container.Instance, content);
            if (node.IsPatch)
            {
                node.AsPatch.Initialize();
            }

            // Inlet nodes receive the pin factory of this patch's parent container. The cast
            // requires that parent to be an IRootNodeContainer.
            if (node.NodeInstance is IInletNode<IRootPatchPinFactory>)
            {
                IInletNode<IRootPatchPinFactory> inlet = (IInletNode<IRootPatchPinFactory>)node.NodeInstance;
                IRootNodeContainer parentRootContainer = (IRootNodeContainer)ParentContainer;
                inlet.SetSubPinFactory(parentRootContainer.PinFactory);
            }

            var instance = (IRootNodeInstance)container.Instance;
            // The node is evaluated through a closure over its instance, so every node instance
            // must implement IRootNodeInstance for the cast above. AlwaysRun is taken from the
            // node's metadata.
            evaluator.RegisterNode(node, container, () => instance.Evaluate(), args.Metadata.AlwaysRun);
        }
    }
}
