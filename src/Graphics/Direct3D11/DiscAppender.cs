/*
 * Collects disc descriptors into a list while keeping a stack of position offsets, so each
 * appended disc is shifted by the sum of all positions pushed so far. Callers wrap nested appends
 * in a PushPosition and PopPosition pair.
 */
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DiscAppender
    {
        public StructList<DiscDescriptor> discs;
        Vector3 currentPosition;
        public Vector3 CurrentPosition
        {
            get { return currentPosition; }
        }
        Stack<Vector3> positions = new Stack<Vector3>();

        public DiscAppender(int capacity)
        {
            this.discs = new StructList<DiscDescriptor>(capacity);
            // The zero base entry gives the first PushPosition something to peek at.
            positions.Push(Vector3.Zero);
        }

        public void PushPosition(Vector3 position)
        {
            // Offsets add up: pushing (1,0,0) and then (0,2,0) makes the current position (1,2,0).
            this.currentPosition = position + positions.Peek();
            positions.Push(currentPosition);
        }

        public void PopPosition()
        {
            positions.Pop();
            currentPosition = positions.Count > 0 ? positions.Peek() : Vector3.Zero;
        }

        public void Append(ref DiscDescriptor descriptor)
        {
            var desc = descriptor;
            // Only the copy is offset, so the caller's descriptor is unchanged; a disc at (0,0,1)
            // under (1,2,0) is stored at (1,2,1).
            desc.Position += currentPosition;
            discs.Add(desc);
        }
    }
}
