/*
 * Keeps a patch's graph state: nodes, links, node groups, and records of nodes and links that
 * could not be resolved. Adding or removing a node or link updates these lists and announces the
 * change in a fixed order: first the virtual OnX hook, then each registered listener, then the
 * matching .NET event. Derived patches supply CreateNode, which builds a node's implementation,
 * and DoEvaluate, which Evaluate wraps between BeginEvaluate and EndEvaluate. A node that is
 * itself a patch gets its inner patch tied to this one on construction and cleared recursively on
 * removal. Initialize must run before any node removal that can log, because logging goes through
 * Context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Engine.Patch.Evaluation;
using SeldaVik.API;

namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class AbstractPatch : IInternalPatch, IPatch
    {
        public event EventHandler BeginEvaluate;
        public event EventHandler EndEvaluate;

        public event EventHandler<SourcedEventArgs<INode>> NodeAdded;
        public event EventHandler<SourcedEventArgs<INode>> NodeRemoved;

        public event EventHandler<SourcedEventArgs<ILink>> LinkAdded;
        public event EventHandler<SourcedEventArgs<ILink>> LinkRemoved;

        private List<Node> nodes;
        private List<Link> links;
        private List<NodeGroup> groups;
        private List<InvalidNode> invalidNodes = new List<InvalidNode>();
        private List<InvalidLink> invalidLinks;
        /// <summary>
        /// Listeners are called in registration order, after the OnX hook and before the public
        /// event. Registering the same listener twice means it is called twice.
        /// </summary>
        private List<IPatchListener> listeners = new List<IPatchListener>();

        /// <summary>
        /// Public field that starts as a NullNodeTimingRecoreder instance, so callers can swap in
        /// another recorder.
        /// </summary>
        public INodeTimingRecorder recorder = new NullNodeTimingRecoreder();
        /// <summary>
        /// Changed only by Suspend and Resume. This class only stores the flag; derived types read
        /// it through IsSuspended.
        /// </summary>
        private bool isSuspended;
        public bool ShowNodeGroups = true;

        /// <summary>
        /// Returns the live backing list, not a copy. Adding or removing through it skips every
        /// listener and event.
        /// </summary>
        public List<Node> NodeList
        {
            get
            {
                return nodes;
            }
        }

        public List<NodeGroup> Groups
        {
            get
            {
                return groups;
            }
        }

        /// <summary>
        /// Creates an empty not read only patch
        /// </summary>
        public AbstractPatch()
        {
            // All of these lists are non-null from construction on, so the members below never
            // test them for null.
            nodes = new List<Node>();
            links = new List<Link>();
            invalidLinks = new List<InvalidLink>();
            groups = new List<NodeGroup>();
        }

        #region New Stuff

        public IPatch ParentPatch { get; set; }
        public System.Guid Id { get; protected set; }
        public bool IsReadOnly { get; set; }
        public virtual bool PinToolTipName { get { return false; } }

        protected IFlareContext Context {get; set;}

        public virtual bool ShowPinNames
        {
            get
            {
                return true;
            }
        }

        public virtual bool PreventDependentLink
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShowInputPinsInInspector
        {
            get
            {
                return false;
            }
        }

        public virtual bool ShowOutputPinsInInspector
        {
            get
            {
                return false;
            }
        }

        public void SetReadOnly(bool ro)
        {
            IsReadOnly = ro;
        }

        public void SetUid(Guid uid)
        {
            Id = uid;
        }

        protected virtual void Initialized()
        {
        }

        /// <summary>
        /// Context is assigned before the Initialized hook runs, so overrides can already use it.
        /// Collaborator mode forces the patch read-only; other modes leave IsReadOnly as it was.
        /// </summary>
        public void Initialize(IFlareContext context)
        {
            this.Context = context;

            if (context.AppMode == SeldaVik.Runtime.AppMode.Collaborator)
            {
                IsReadOnly = true;
            }

            this.Initialized();
        }

        /// <summary>
        /// Same list as NodeList, exposed read-only, so it reflects changes at once.
        /// </summary>
        public IReadOnlyList<INode> Nodes
        {
            get
            {
                return nodes;
            }
        }

        public IReadOnlyList<ILink> Links
        {
            get
            {
                return links;
            }
        }

        public IList<InvalidLink> InvalidLinks
        {
            get
            {
                return invalidLinks;
            }
        }

        public IList<InvalidNode> InvalidNodes
        {
            get
            {
                return invalidNodes;
            }
        }

        /// <summary>
        /// Linear scan over every pin of every node, comparing the underlying instance by
        /// reference. Returns the first owning node, or null if no pin wraps the instance. Each pin
        /// must be a Pin or the cast throws.
        /// </summary>
        public Node FindParentNode(IPinInstance instance)
        {
            foreach (var n in nodes)
            {
                foreach (var p in n.Pins)
                {
                    if (((Pin)p).RawInstance == instance)
                        return n;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first invalid node with a matching Id, or null.
        /// </summary>
        public INode FindInvalidNode(Guid uid)
        {
            for (int i = 0; i < invalidNodes.Count; i++)
            {
                if (invalidNodes[i].Id == uid)
                    return invalidNodes[i];
            }

            return null;
        }

        public void RegisterListener(IPatchListener listener)
        {
            listeners.Add(listener);
        }

        public void UnregisterListener(IPatchListener listener)
        {
            listeners.Remove(listener);
        }

        /// <summary>
        /// Nodes go first: each node removal also removes its links and raises events. ClearLinks
        /// then empties whatever links are left, with no events.
        /// </summary>
        public void ClearPatch()
        {
            ClearNodes();
            ClearLinks();
        }

        public void ClearLinks()
        {
            links.Clear();
        }

        public void ClearNodes()
        {
            // Iterates a snapshot because RemoveNode removes from nodes; enumerating the live list
            // while it changes would throw InvalidOperationException.
            foreach (var node in NodeList.ToList())
            {
                RemoveNode(this, node);
            }
        }

        public void AddInvalidLink(InvalidLink invalidLink)
        {
            invalidLinks.Add(invalidLink);
        }

        public void AddInvalidNode(InvalidNode invalidNode)
        {
            invalidNodes.Add(invalidNode);
        }

        public void RemoveInvalidNode(InvalidNode invalidNode)
        {
            invalidNodes.Remove(invalidNode);
        }

        /// <summary>
        /// Teardown order: clear a nested patch, remove the node's links, announce the removal,
        /// dispose the instance, then drop the node from nodes, groups and invalid links.
        /// NodeRemoved fires while the node is still in Nodes.
        /// </summary>
        public void RemoveNode(object commandSource, INode node)
        {
            var n = (Node)node;

            if (n.IsPatch)
            {
                // The nested patch must derive from AbstractPatch for this cast to work.
                var inner = (AbstractPatch)n.AsPatch.Patch;
                
                //check for any disposables to dispose
                Utilities.DisposeIfNeeded(inner);
                
                // ClearPatch calls RemoveNode on the inner patch, so nesting at any depth is torn
                // down.
                inner.ClearPatch();
            }

            foreach (var pin in n.Pins)
            {
                //remove all linked links from ourself
                links.Where(l => l.Contains(pin)).ToList().ForEach(l => RemoveLink(commandSource, l));
            }

            RaiseNodeRemoved(commandSource, n);

            // if this node is disposable... dispose it
            if (n.NodeInstance is IDisposable)
            {
                var disp = (IDisposable)n.NodeInstance;

                // A failed Dispose is logged with the node title and the exception message, and
                // removal goes on. Context must already have been set by Initialize.
                try
                {
                    disp.Dispose();
                }
                catch (Exception ex)
                {
                    Context.LogConsole.Log(NotificationSeverity.Error, string.Format("Error disposing node : {0}", n.Title));
                    Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                }
            }

            nodes.Remove(n);

            //remove node from either node group if part of one
            var groupToRemoveIfNeeded = (NodeGroup)null;
            // Example: a group holding this node and one other is left with one node, so it is
            // marked and then removed after the loop. The loop cannot remove it directly while
            // Groups is being enumerated.
            foreach (var group in Groups)
            {
                if (group.Nodes.Contains(n))
                {
                    group.RemoveNode(n);

                    //if only one node in the group... delete it as it is no longer valid as a group
                    if (group.Nodes.Count < 2)
                        groupToRemoveIfNeeded = group;
                }
            }

            if (groupToRemoveIfNeeded != null)
            {
                groups.Remove(groupToRemoveIfNeeded);
            }

            // Matches are collected first and removed afterwards, so index-based scanning is not
            // upset by the list shrinking. Nodes are compared by reference.
            var invalidlinksToDelete = new List<InvalidLink>();
            for (int i = 0; i < InvalidLinks.Count; i++)
            {
                if (invalidLinks[i].Node1 == n || invalidLinks[i].Node2 == n)
                {
                    invalidlinksToDelete.Add(invalidLinks[i]);
                }
            }
            foreach (var invalid in invalidlinksToDelete)
            {
                invalidLinks.Remove(invalid);
            }
        }

        /// <summary>
        /// CreateNode builds the implementation and pins before the node goes into the list. If
        /// CreateNode throws, the node is never added and NodeAdded never fires.
        /// </summary>
        public void ConstructNode(object commandSource, INode node, NodeInstanceCreationArguments args)
        {
            var n = (Node)node;

            //construct/initialize the node
            CreateNode(n, args);

            if (n.IsPatch)
            {
                // The inner patch gets the same Id as the node hosting it and this patch as its
                // parent.
                var c = (AbstractPatch)n.AsPatch.Patch;
                c.SetUid(n.Id);
                c.ParentPatch = this;
            }

            nodes.Add(n);
            RaiseNodeAdded(commandSource, n);
        }

        /// <summary>
        /// Returns the created node instance
        /// </summary>
        public INode CreateNode(object commandSource, NodeCreationArgs creationArgs, NodeInstanceCreationArguments instanceArguments)
        {
            //construct the node object itself
            var n = new Node(creationArgs);

            //construct the node object contents including any in/out pins
            //and constructing/creating the implementation (DynamicNode)
            ConstructNode(commandSource, n, instanceArguments);

            return n;
        }

        /// <summary>
        /// For nodes already built elsewhere. It skips CreateNode and the nested-patch wiring that
        /// ConstructNode does.
        /// </summary>
        protected void AddNode(object commandSource, Node node)
        {
            nodes.Add(node);
            RaiseNodeAdded(commandSource, node);
        }

        /// <summary>
        /// Delete disconnects both pins before the link leaves the list and LinkRemoved is raised.
        /// </summary>
        public void RemoveLink(object commandSource, ILink link)
        {
            var l = (Link)link;

            //disconnect each
            l.Delete();

            //remove the link instance reference
            links.Remove(l);

            RaiseLinkRemoved(commandSource, l);
        }

        /// <summary>
        /// Returns and Adds the created Link instance
        /// </summary>
        public ILink AddLink(object commandSource, IPin p1, IPin p2)
        {
            // Connection is made in both directions. If the second direction fails, the first is
            // undone and the exception is rethrown, so no one-sided connection or Link object is
            // left behind.
            p1.Connect(p2);
            try
            {
                p2.Connect(p1);
            }
            catch
            {
                p1.Disconnect(p2);
                throw;
            }

            // The Link constructor orders the pins into source and sink whichever order they were
            // passed in.
            var link = new Link(p1, p2);

            links.Add(link);
            RaiseLinkAdded(commandSource, link);

            return link;
        }

        #region Events

        /// <summary>
        /// The hook runs first, then listeners, then subscribers, with the same commandSource for
        /// all three.
        /// </summary>
        private void RaiseNodeAdded(object commandSource, Node node)
        {
            OnNodeAdded(commandSource, node);

            listeners.ForEach((i) => i.NodeAdded(commandSource, node));

            if (NodeAdded != null)
            {
                NodeAdded(this, new SourcedEventArgs<INode>(commandSource, node));
            }
        }

        private void RaiseNodeRemoved(object commandSource, Node node)
        {
            OnNodeRemoved(commandSource, node);

            listeners.ForEach((i) => i.NodeRemoved(commandSource, node));

            if (NodeRemoved != null)
            {
                NodeRemoved(this, new SourcedEventArgs<INode>(commandSource, node));
            }
        }

        private void RaiseLinkAdded(object commandSource, Link link)
        {
            OnLinkAdded(commandSource, link);

            listeners.ForEach((i) => i.LinkAdded(commandSource, link));

            if (LinkAdded != null)
            {
                LinkAdded(this, new SourcedEventArgs<ILink>(commandSource, link));
            }
        }

        private void RaiseLinkRemoved(object commandSource, Link link)
        {
            OnLinkRemoved(commandSource, link);

            listeners.ForEach((i) => i.LinkRemoved(commandSource, link));

            if (LinkRemoved != null)
            {
                LinkRemoved(this, new SourcedEventArgs<ILink>(commandSource, link));
            }
        }

        protected virtual void OnNodeAdded(object commandSource, Node node)
        {

        }

        protected virtual void OnNodeRemoved(object commandSource, Node node)
        {

        }

        protected virtual void OnLinkAdded(object commandSource, ILink link)
        {

        }

        protected virtual void OnLinkRemoved(object commandSource, ILink link)
        {

        }

        #endregion Events

        // Patch evaluation pipeline
        public void Evaluate()
        {
            // If DoEvaluate throws, EndEvaluate is not raised for this pass.
            if (BeginEvaluate != null)
                BeginEvaluate(this, EventArgs.Empty);

            DoEvaluate();

            if (EndEvaluate != null)
                EndEvaluate(this, EventArgs.Empty);
        }

        /// <summary>
        /// Must create the node's implementation and pins. ConstructNode calls it before the node
        /// is added to the patch.
        /// </summary>
        protected abstract void CreateNode(Node node, NodeInstanceCreationArguments args);

        protected abstract void DoEvaluate();

        protected virtual void EarlyEvaluate(INodeContainer node)
        {
        }

        protected bool IsSuspended() { return isSuspended; }

        public void Suspend()
        {
            isSuspended = true;
        }

        /// <summary>
        /// The flag is cleared before OnResume runs, so overrides already see the patch as not
        /// suspended.
        /// </summary>
        public void Resume()
        {
            isSuspended = false;
            OnResume();
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Only forwards to EarlyEvaluate, which does nothing unless a derived type overrides it.
        /// </summary>
        [Obsolete("??")]
        public void Evaluate(INodeContainer node)
        {
            EarlyEvaluate(node);
        }

        #endregion

        #region public API
        public INode watchedNode;

        public INodeContainer ParentContainer { get; set; }

        /// <summary>
        /// A light weight query for derived types to notify that 
        /// a parameter is exposed that underlying by our own parameter type
        /// default is false as its driven by exposable types
        /// </summary>
        public virtual bool IsExposed(INodeParameter p)
        {
            return false;
        }

        /// <summary>
        /// Does nothing by default; derived types override it.
        /// </summary>
        public virtual void ExposeParameter(INode node, INodeParameter rp)
        {
        }
        #endregion
    }        
}
