/*
 * Drives the system cursor through WinForms. Position is in screen coordinates, and the modifier
 * state is read live from the keyboard each time it is accessed.
 */
using System.Drawing;
using System.Windows.Forms;
using SharpDX;

namespace SeldaVik.Core.Input
{
    public sealed class WindowsCursorController : ICursorController
    {
        /// <summary>
        /// Setting truncates fractional coordinates toward zero, so 10.9 becomes 10.
        /// </summary>
        public Vector2 Position { get { var point = Cursor.Position; return new Vector2(point.X, point.Y); } set { Cursor.Position = new System.Drawing.Point((int)value.X, (int)value.Y); } }

        public ModifierKeys ModifierKeys { get { return Control.ModifierKeys.GetModifierKeys(); } }

        public void Hide() { Cursor.Hide(); }

        public void Show() { Cursor.Show(); }
    }
}
