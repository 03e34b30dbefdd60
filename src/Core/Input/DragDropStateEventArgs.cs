/*
 * Carries one drag-and-drop event's position, button, modifiers and data reader as read-only
 * values. It also has a writable Operation that handlers set to report what the drop would do.
 */
using System;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class DragDropStateEventArgs : EventArgs
    {
        private Vector2 position;
        private MouseButton mouseButton;
        private ModifierKeys modifierKeys;
        private IDragDropDataReader dataReader;

        public DragDropStateEventArgs(Vector2 position, MouseButton mouseButton, ModifierKeys modifierKeys, IDragDropDataReader dataReader)
        {
            this.position = position;
            this.mouseButton = mouseButton;
            this.modifierKeys = modifierKeys;
            // Operation starts as None, so if no handler sets it, the drag is answered with no
            // effect.
            this.Operation = DrapDropOperation.None;
            this.dataReader = dataReader;
        }

        public Vector2 Position { get { return position; } }
        public MouseButton MouseButton { get { return mouseButton; } }
        public ModifierKeys ModifierKeys { get { return modifierKeys; } }
        public DrapDropOperation Operation { get; set; }
        public IDragDropDataReader DataReader { get { return dataReader; } }
    }
}
