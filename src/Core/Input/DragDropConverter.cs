/*
 * Converts Windows Forms drag-and-drop data into the engine's own types and back. AsDragDropState
 * turns a DragEventArgs into a DragDropStateEventArgs that holds a client-relative position, one
 * mouse button, a modifier key and a data reader. GetEffectFromOperation maps the operation a
 * handler chose back to a DragDropEffects value. The raw KeyState integer is decoded through a
 * private flags enum.
 */
using System;
using System.Windows.Forms;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public static class DragDropConverter
    {
        /// <summary>
        /// Mirrors the bit layout of DragEventArgs.KeyState, for example 1 for the left button, 4
        /// for Shift and 32 for Alt, so the integer can be cast directly to this enum.
        /// </summary>
        [Flags]
        private enum DragDropFlags
        {
            None = 0,
            LeftMouseButton = 1,
            RightMouseButton = 2,
            Shift = 4,
            Ctrl = 8,
            MiddleMouseButton = 16,
            Alt = 32
        }

        #region Drag and Drop State Converter
        private static MouseButton GetMouseButton(int key)
        {
            var keys = (DragDropFlags)key;
            // The checks run in a fixed priority, so when several buttons are held only one is
            // reported. Left and right together (KeyState 3) yields Left.
            if (keys.HasFlag(DragDropFlags.LeftMouseButton)) return MouseButton.Left;
            if (keys.HasFlag(DragDropFlags.RightMouseButton)) return MouseButton.Right;
            if (keys.HasFlag(DragDropFlags.MiddleMouseButton)) return MouseButton.Middle;

            return MouseButton.None;
        }


        private static ModifierKeys GetModifierKey(int key)
        {
            var keys = (DragDropFlags)key;
            var m = ModifierKeys.None;
            // Each test returns at once, so only one modifier is reported even when several are
            // held. Ctrl+Shift (KeyState 12) yields Control, and Alt outranks both.
            if (keys.HasFlag(DragDropFlags.Alt)) return m | ModifierKeys.Alt;
            if (keys.HasFlag(DragDropFlags.Ctrl)) return m | ModifierKeys.Control;
            if (keys.HasFlag(DragDropFlags.Shift)) return m | ModifierKeys.Shift;

            return m;
        }

        public static DragDropEffects GetEffectFromOperation(this DrapDropOperation operation)
        {
            switch (operation)
            {
                case DrapDropOperation.Copy: return DragDropEffects.Copy;
                case DrapDropOperation.Move: return DragDropEffects.Move;
                case DrapDropOperation.ShortCut: return DragDropEffects.Link;
                default: return DragDropEffects.None;
            }
        }

        public static DragDropStateEventArgs AsDragDropState(this DragEventArgs e, Control parentControl)
        {
            // DragEventArgs carries screen coordinates, so they are converted to parentControl's
            // client area before the state is built.
            var point = parentControl.PointToClient(new System.Drawing.Point(e.X, e.Y));
            return new DragDropStateEventArgs(new Vector2(point.X, point.Y),
                                              GetMouseButton(e.KeyState),
                                              GetModifierKey(e.KeyState),
                                              new WindowsDragDropDataReader(e.Data));
        }
        #endregion
    }
}
