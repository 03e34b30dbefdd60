/*
 * Immutable mouse event data: FromRoot starts an event with both positions equal, and FromPosition
 * and Translate create new instances with a moved Position while carrying over RootPosition,
 * button and click count, leaving the original unchanged.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// Position is local to the element receiving the event; RootPosition stays where the event
    /// entered the root, so both are kept when the position is moved.
    /// </summary>
    public sealed class MouseStateEventArgs : EventArgs
    {
        private readonly Vector2 position;
        private readonly Vector2 rootPosition;
        private readonly MouseButton mouseButton;
        private readonly int clickCount;

        private MouseStateEventArgs(Vector2 position, Vector2 rootPosition, MouseButton mouseButton, int clickCount)
        {
            this.position = position;
            this.rootPosition = rootPosition;
            this.mouseButton = mouseButton;
            this.clickCount = clickCount;
        }

        /// <summary>
        /// Example: FromRoot(100, 50, MouseButton.Left, 1).Translate(new Vector2(-20, -10)) has
        /// Position (80, 40), RootPosition (100, 50), LeftButton true and ClickCount 1.
        /// </summary>
        public static MouseStateEventArgs FromRoot(float x, float y, MouseButton mouseButton, int clickCount)
        {
            var position = new Vector2(x, y);
            return new MouseStateEventArgs(position, position, mouseButton, clickCount);
        }

        public Vector2 Position { get { return position; } }
        public Vector2 RootPosition { get { return rootPosition; } }
        public float X { get { return position.X; } }
        public float Y { get { return position.Y; } }
        /// <summary>
        /// One button value is stored, so LeftButton and RightButton are never both true, and any
        /// other MouseButton value makes both false.
        /// </summary>
        public bool LeftButton { get { return mouseButton == MouseButton.Left; } }
        public bool RightButton { get { return mouseButton == MouseButton.Right; } }
        public int ClickCount { get { return clickCount; } }

        public MouseStateEventArgs FromPosition(Vector2 newPosition)
        {
            return new MouseStateEventArgs(newPosition, rootPosition, mouseButton, clickCount);
        }

        public MouseStateEventArgs Translate(Vector2 offset)
        {
            return FromPosition(position + offset);
        }
    }
}
