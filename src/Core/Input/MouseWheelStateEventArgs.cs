/*
 * Immutable wheel event data; WindowsFormsMouseDevice fills it with the control-relative cursor
 * position and the delta straight from the Windows Forms event.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class MouseWheelStateEventArgs : EventArgs
    {
        private readonly Vector2 position;
        private readonly int delta;

        public MouseWheelStateEventArgs(Vector2 position, int delta)
        {
            this.position = position;
            this.delta = delta;
        }

        public Vector2 Position { get { return position; } }
        /// <summary>
        /// Raw wheel delta, 120 a notch.
        /// </summary>
        public int Delta { get { return delta; } }
    }
}
