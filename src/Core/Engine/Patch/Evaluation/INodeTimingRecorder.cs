/*
 * Appends, removes, clears and reads back a TimeSpan timing for each graph node, keyed by the
 * node.
 */
using System;
using SeldaVik.Runtime;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeTimingRecorder
    {
        void AppendTiming(Runtime.Graph.INode node);
        void RemoveTiming(Runtime.Graph.INode node);
        void ClearTimings();
        TimeSpan GetTiming(Runtime.Graph.INode node);
    }
}
