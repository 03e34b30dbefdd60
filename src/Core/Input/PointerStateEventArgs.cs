/*
 * Immutable pointer event data: the public constructor sets RootPosition equal to Position, and
 * only FromPosition, through the private constructor, creates args whose two positions differ.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// One touch pointer; Position is local to the receiving element, RootPosition stays where the
    /// event entered the root.
    /// </summary>
    public sealed class PointerStateEventArgs : EventArgs
    {
        private readonly int id;
        private readonly bool isPrimary;
        private readonly Vector2 position;
        private readonly Vector2 rootPosition;

        public PointerStateEventArgs(int id, bool isPrimary, Vector2 position)
            : this(id, isPrimary, position, position)
        {
        }

        private PointerStateEventArgs(int id, bool isPrimary, Vector2 position, Vector2 rootPosition)
        {
            this.id = id;
            this.isPrimary = isPrimary;
            this.position = position;
            this.rootPosition = rootPosition;
        }

        public int Id { get { return id; } }
        public bool IsPrimary { get { return isPrimary; } }
        public Vector2 Position { get { return position; } }
        public Vector2 RootPosition { get { return rootPosition; } }

        /// <summary>
        /// Id and IsPrimary are carried over, so a translated copy still matches the contact
        /// WindowsFormsPointerDevice stores under that Id.
        /// </summary>
        public PointerStateEventArgs FromPosition(Vector2 newPosition)
        {
            return new PointerStateEventArgs(id, isPrimary, newPosition, rootPosition);
        }

        /// <summary>
        /// Example: args at (10, 10) translated by (5, 0) give Position (15, 10) while RootPosition
        /// stays (10, 10).
        /// </summary>
        public PointerStateEventArgs Translate(Vector2 offset)
        {
            return FromPosition(position + offset);
        }
    }
}
