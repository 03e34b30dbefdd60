/*
 * Runs registered node callbacks in dependency order, driven by a frame counter that all entries
 * share. RegisterNode stores an entry both in a list, which sets the order of a frame, and in a
 * map, which Pull uses to find upstream entries. Each frame-level Evaluate call bumps the counter
 * and then runs entries through Run, which pulls upstream entries recursively before calling the
 * entry's own callback. An entry runs at most once per counter value. Timing is recorded only for
 * nodes put in the timing table, or for the container held in watchednode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    /// <summary>
    /// Evaluates the registered nodes of a patch once per frame. A node first pulls the nodes linked
    /// to its sink pins (of a lazy node only the inputs it needs after PreEvaluate); nodes
    /// registered with alwaysRun are the ones a frame starts from. A node whose container has flow
    /// control switched off is skipped.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimplePatchEvaluator<TContainer> : INodeTimingRecorder where TContainer : class, INodeContainer
    {
        /// <summary>
        /// Frame starts at -1 so that a new entry never matches the counter, which is 0 or higher,
        /// and it runs the next time it is reached.
        /// </summary>
        class Entry
        {
            public INode Node;
            public TContainer Container;
            public Action Evaluate;
            public bool AlwaysRun;
            public int Frame;
        }

        readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Registering the same node twice leaves two entries in the list, while this map keeps
        /// only the later one, so UnregisterNode removes only that one.
        /// </summary>
        readonly Dictionary<INode, Entry> nodes = new Dictionary<INode, Entry>();
        /// <summary>
        /// Any node with a key here is timed on every run; AppendTiming adds the key and GetTiming
        /// reads it back.
        /// </summary>
        readonly Dictionary<INode, TimeSpan> timings = new Dictionary<INode, TimeSpan>();
        /// <summary>
        /// Both frame-level Evaluate methods bump this; Run compares it against Entry.Frame to skip
        /// nodes that already ran.
        /// </summary>
        int frame;

        public TContainer watchednode;

        public void RegisterNode(INode node, TContainer container, Action evaluate, bool alwaysRun)
        {
            var entry = new Entry { Node = node, Container = container, Evaluate = evaluate, AlwaysRun = alwaysRun, Frame = -1 };
            entries.Add(entry);
            nodes[node] = entry;
        }

        public void UnregisterNode(INode node)
        {
            Entry entry;
            if (nodes.TryGetValue(node, out entry))
            {
                entries.Remove(entry);
                nodes.Remove(node);
            }
            timings.Remove(node);
        }

        public void Evaluate(IFlareContext context)
        {
            frame++;
            // Iterating a snapshot lets a callback register or unregister nodes without
            // invalidating the enumeration of the list.
            foreach (var entry in entries.ToArray())
                if (entry.AlwaysRun)
                    Run(entry);
        }

        /// <summary>
        /// Unlike Evaluate, every entry is a starting point here, not only those registered with
        /// alwaysRun.
        /// </summary>
        public void EvaluateForced(IFlareContext context)
        {
            frame++;
            foreach (var entry in entries.ToArray())
                Run(entry);
        }

        /// <summary>
        /// The frame counter is not bumped, so an entry that already ran in the current frame
        /// returns at once from Run; only the first entry with this container is run.
        /// </summary>
        public void Evaluate(TContainer container)
        {
            foreach (var entry in entries)
                if (entry.Container == container)
                {
                    Run(entry);
                    return;
                }
        }

        void Run(Entry entry)
        {
            if (entry.Frame == frame)
                return;
            // The entry is marked before its inputs are pulled, so a cycle that leads back to it
            // returns here instead of recursing without end.
            entry.Frame = frame;

            var lazy = entry.Node.NodeInstance as ILazyEvaluator;
            // Non-lazy sink pins are pulled first; lazy pins wait until PreEvaluate has run, and
            // are pulled only if NeedsUpdate reports them.
            foreach (var pin in entry.Node.Pins)
                if (pin.Direction == PinDirection.Sink && (lazy == null || !lazy.IsLazy(pin.RawInstance)))
                    Pull(pin);
            if (lazy != null)
            {
                lazy.PreEvaluate();
                foreach (var pin in entry.Node.Pins)
                    if (pin.Direction == PinDirection.Sink && lazy.IsLazy(pin.RawInstance) && lazy.NeedsUpdate(pin.RawInstance))
                        Pull(pin);
            }

            // This check follows the pulls, so upstream nodes still run in this frame even when
            // this node's own callback is skipped.
            var flow = entry.Container as IFlowControl;
            if (flow != null && !flow.IsFlowControlEnabled)
                return;

            if (timings.ContainsKey(entry.Node) || entry.Container == watchednode)
            {
                // The elapsed time of the last run replaces the stored one; the watched container
                // gets an entry added on its first timed run.
                var watch = Stopwatch.StartNew();
                entry.Evaluate();
                timings[entry.Node] = watch.Elapsed;
            }
            else
                entry.Evaluate();
        }

        void Pull(IPin pin)
        {
            foreach (var connected in pin.ConnectedPins)
            {
                Entry upstream;
                // Upstream nodes that were never registered are passed over, so the pull stops at
                // them.
                if (connected.ParentNode != null && nodes.TryGetValue(connected.ParentNode, out upstream))
                    Run(upstream);
            }
        }

        public void AppendTiming(INode node)
        {
            // An existing timing is kept rather than reset to zero.
            if (!timings.ContainsKey(node))
                timings[node] = TimeSpan.Zero;
        }

        public void RemoveTiming(INode node)
        {
            timings.Remove(node);
        }

        public void ClearTimings()
        {
            timings.Clear();
        }

        public TimeSpan GetTiming(INode node)
        {
            TimeSpan timing;
            // Nodes that are not timed report zero, the same as a timed node that has not run yet.
            return timings.TryGetValue(node, out timing) ? timing : TimeSpan.Zero;
        }
    }
}
