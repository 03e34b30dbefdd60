/*
 * Implements INodeTimingRecorder without keeping any state: appending, removing and clearing do
 * nothing and may be called in any order, and GetTiming returns TimeSpan.Zero even for nodes never
 * appended.
 */
using System;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    /// <summary>
    /// Records nothing; every node reads a zero timing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NullNodeTimingRecoreder : INodeTimingRecorder
    {
        public void AppendTiming(Runtime.Graph.INode node)
        {
        }

        public void RemoveTiming(Runtime.Graph.INode node)
        {
        }

        public void ClearTimings()
        {
        }

        public TimeSpan GetTiming(Runtime.Graph.INode node)
        {
            return TimeSpan.Zero;
        }
    }
}
