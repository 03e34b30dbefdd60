/*
 * Shows a fixed-height column of clickable rows over a list of strings, scrolled by the mouse
 * wheel and wrapped endlessly around the data. Drawing and clicking both add the scroll offset to
 * the visible row and wrap it with the modulo indexer, so row i shows item (offset + i) modulo the
 * item count. A left click raises OnItemSelected and a right click raises OnItemHover with the raw
 * item. A clicked row stays highlighted until a draw counter runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using Alignment = SeldaVik.Hud.Base.Layout.Alignment;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ScrollableSelector : SingleControlBase {

        int elementcount = 4;

        /// <summary>
        /// Changing this later leaves Bounds as built, so each row's height becomes the original
        /// total height divided by the new count.
        /// </summary>
        public int ElementCount {
            get {
                return elementcount;
            }
            set {
                elementcount = value;
            }
        }

        public int Selected {
            get;
            private set;
        }

        public ScrollableSelector(string name, int x, int y, int county = 4, int controlWidth = 120) {
            this.Name = name;
            this.Selected = 0;
            elementcount = county;

            data = new List<string>();
            // The height is 20 pixels per visible row.
            this.Bounds = new RectangleF(x, y, controlWidth, 20 * county);
            hitIndex = -1;
            renamer = (s => s);
        }

        public event EventHandler<string> OnItemSelected;

        public event EventHandler<string> OnItemHover;

        int offset = 0;

        List<string> data;

        int framecounter = 0;

        int hitIndex;

        /// <summary>
        /// ToList copies the items, so later changes to the caller's list are not seen; the scroll
        /// offset is kept as it was.
        /// </summary>
        public void SetData(IReadOnlyList<string> data) {
            this.data = data.ToList();
        }

        /// <summary>
        /// Passing null restores the identity renamer, so OnDraw can always call it.
        /// </summary>
        public void AttachRenamer(Func<string, string> renamer)
        {
            if (renamer == null)
            {
                this.renamer = s => s;
            }
            else
            {
                this.renamer = renamer;
            }
        }

        /// <summary>
        /// The offset has no limit; the modulo indexer wraps it onto the data whenever it is used.
        /// </summary>
        public override void MouseWheel(MouseWheelStateEventArgs args) {
            offset = offset - args.Delta;
        }

        public override void MouseDown(MouseStateEventArgs args) {
            // An empty list ignores clicks, so the modulo indexer is never called with a count of
            // zero.
            if (data.Count == 0) {
                return;
            }
            var V = args.Y;
            if (this.CheckHit(args.X, args.Y)) {
                // The row is the click height divided by the row height; for example, with 4 rows
                // in 80 pixels, y=45 gives row 2.
                var eh = (this.Bounds.Height / elementcount);
                V = V - this.Bounds.Y;
                V /= eh;
                // The clicked row stays highlighted until the draw counter reaches 30, so the
                // highlight lasts about 29 frames.
                this.framecounter = 1;
                hitIndex = (int)V;
                int localIndex = offset + hitIndex;
                // The item index wraps around the data count, so the list repeats endlessly in
                // both directions.
                localIndex = SeldaVik.Core.Utilities.InfiniteModIndexer(localIndex, data.Count);
                if (args.LeftButton) {
                    if (OnItemSelected != null) {
                        OnItemSelected(this, data[localIndex]);
                    }
                } else if (args.RightButton) {
                    if (OnItemHover != null) {
                        OnItemHover(this, data[localIndex]);
                    }
                }

            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer) {
            // A hitIndex of -1 means no highlighted row, and the counter only advances while a row
            // is highlighted.
            if (hitIndex > -1)
                framecounter++;
            if (framecounter == 30) {
                framecounter = 0;
                hitIndex = -1;
            }
            var eh = (this.Bounds.Height / elementcount);
            var scope = this.Bounds;
            scope.Height /= elementcount;
            for (int i = 0; i < elementcount; i++) {
                DrawShapeOptions ds = DrawShapeOptions.Default;
                // hitIndex is a visible row, not a data index, so the highlight stays on the same
                // screen row even if the wheel scrolls the items under it.
                renderer.FillRectangle(scope, i != hitIndex ? eCustomBrush.WidgetBackground : eCustomBrush.WidgetFocusedBackGround);
                renderer.DrawRectangle(ref scope, ref ds);

                if (data.Count > 0) {
                    int localIndex = offset + i;
                    localIndex = SeldaVik.Core.Utilities.InfiniteModIndexer(localIndex, data.Count);

                    // The renamer changes only the drawn text; the events still receive the
                    // original item string.
                    string text = renamer(data[localIndex]);
                    renderer.DrawText(text, scope, Alignment.MiddleCenter, eCustomBrush.WidgetText);
                }
                scope.Y += eh;
            }
        }

        /// <summary>
        /// Set to identity in the constructor and by AttachRenamer on null, so it is never null
        /// when drawing.
        /// </summary>
        private Func<string, string> renamer;
    }
}
