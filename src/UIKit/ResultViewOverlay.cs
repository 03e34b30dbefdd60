/*
 * Shows a ResultList through an ArrayViewer drawn as an overlay. Each navigation call updates the
 * list, then Refresh copies the visible strings, the highlight and row visibility into the
 * viewer's children. Draw records the screen origin that MouseDown later uses to turn pointer
 * positions into local ones, so Draw must run before clicks are hit-tested.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using Alignment = SeldaVik.Hud.Base.Layout.Alignment;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ResultViewOverlay<TItem> {

        private ArrayViewer<TItem> arrayView;

        private ResultList<TItem> resultList;

        public IReadOnlyList<TItem> Data {
            set {
                resultList.Data = value;
            }
        }

        public int SelectedIndex {
            get {
                return resultList.SelectedIndex;
            }
        }

        public TItem SelectedValue
        {
            get
            {
                return resultList.Data[SelectedIndex];
            }
        }


        public event EventHandler SelectionChanged; 

        /// <summary>
        /// Item text comes from ToString. Row indices are hidden in the viewer.
        /// </summary>
        public ResultViewOverlay(int maxViewCount) {
            this.arrayView = new ArrayViewer<TItem>(maxViewCount);
            this.resultList = new ResultList<TItem>(maxViewCount, item => item.ToString());
            this.arrayView.ShowIndex = false;
        }

        public void Scroll(int delta) {
            resultList.Scroll(delta);
            Refresh();
        }

        public void Next() {
            resultList.SelectNext();
            Refresh();
        }

        public void Previous() {
            resultList.SelectPrevious();
            Refresh();
        }

        /// <summary>
        /// Highlights the selected visible row and hides rows past the data. For example, 2 items
        /// in 5 rows leave rows 2 to 4 hidden.
        /// </summary>
        public void Refresh() {
            for (int i = 0; i < resultList.MaxDisplayElements; i++) {
                arrayView.Values.Children[i].BackgroundBrush = (i == resultList.SelectedRangeIndex) ? eCustomBrush.WidgetSelectionBackGround : eCustomBrush.WidgetBackground;
                arrayView.Values.Children[i].Text = resultList.DisplayData[i];
                arrayView.Values.Children[i].IsVisible = i < resultList.ElementCount;
            }
        }

        public void MouseDown(MouseStateEventArgs args) {
            // Subtracting the origin stored by Draw gives coordinates relative to the overlay.
            var localArgs = args.Translate(-origin);
            if (arrayView.CheckHit(localArgs.Position)) {

                for (int i = 0; i < arrayView.ElementCount; i++)
                {
                    if (arrayView.Values.Children[i].CheckHit(localArgs.Position))
                    {
                        var previousIndex = SelectedIndex;
                        resultList.SelectInRange(i);
                        if (localArgs.ClickCount == 1)//double click to select and close
                            Refresh();
                        else
                        {
                            InteractionContext.Keyboard.ReleaseFocus();
                            InteractionContext.Mouse.ReleaseCapture();
                        }

                        // SelectedIndex includes the scroll offset, so it is compared with the
                        // data index held before the click rather than with the visible row i.
                        if (SelectedIndex != previousIndex && SelectionChanged != null)
                            SelectionChanged(this, EventArgs.Empty);   //select only

                        return;
                    }
                }
            }
            else
            {
                InteractionContext.Mouse.ReleaseCapture();
                InteractionContext.Keyboard.ReleaseFocus();
            }
        }

        Vector2 origin = Vector2.Zero;

        /// <summary>
        /// The overlay is only queued here. DrawOverlay runs later at the absolute origin computed
        /// from the renderer's current origin.
        /// </summary>
        public void Draw(Vector2 position, IFlareUIRenderer renderer) {
            origin = renderer.Origin + position;
            renderer.AttachOverlayTask(re => DrawOverlay(re));
        }

        /// <summary>
        /// Draws the viewer with a back brush at 0.75 alpha, then restores the renderer's position
        /// and brush.
        /// </summary>
        void DrawOverlay(IFlareUIRenderer renderer) {
            renderer.Move(origin.X, origin.Y, true);
            renderer.SetBackBrushAlpha(0.75f);
            arrayView.Draw(renderer);
            renderer.Restore();
            renderer.RestoreBackBrush();
        }
    }
}
