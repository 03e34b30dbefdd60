/*
 * A button that opens a list of strings below itself and lets the user pick one entry, which then
 * becomes the button's caption. A left click takes keyboard focus and mouse capture, and the list
 * overlay is drawn only while focus is held. The arrow keys and the mouse wheel move through
 * resultList, and Return or a click on a row commits the choice. resultList holds the data, the
 * selection and the visible window, and UpdateView copies that state into the arrayView rows. The
 * origin recorded in OnDraw places the overlay and converts click positions, so hit tests rely on
 * an earlier draw.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Input;
using SharpDX;
using SharpDX.Direct2D1;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DropDown : BangButton
    {
        /// <summary>
        /// Row i of this viewer shows entry i of resultList's display window, and UpdateView keeps
        /// the two in step.
        /// </summary>
        ArrayViewer<string> arrayView;
        ResultList<string>  resultList;

        public IReadOnlyList<string> Data
        {
            set
            {
                // When the list is empty the caption keeps its current text.
                resultList.Data = value;
                if(value.Count > 0)
                    Name = resultList.DisplayData[0];
            }



        }
        public event EventHandler SelectionChanged;
        public int SelectedIndex
        {
            get { return resultList.SelectedIndex; }
            set { resultList.SelectedIndex = value; }
        }

        Vector2 origin = Vector2.Zero;

        /// <summary>
        /// The name goes to the base class, but the caption is then cleared, so it stays blank
        /// until Data is set or a choice is made. maxElementCount sizes both the row viewer and the
        /// display window.
        /// </summary>
        public DropDown(string name, Vector2 origin, int maxElementCount) : base(name)
        {
            this.Resize(120.0f, 20.0f);
            this.Name = "";
            this.ShowName = true;
            this.arrayView = new ArrayViewer<string>(maxElementCount);
            this.resultList = new ResultList<string>(maxElementCount, s => s);
            arrayView.ShowIndex = false;


        }
        public string SelectedValue
        {
            // Indexes the full Data list by SelectedIndex, not the window's DisplayData.
            get { return resultList.Data[SelectedIndex]; }
        }
        public override void PreviewKeyDown(KeyStateEventArgs args)
        {
            base.PreviewKeyDown(args);
            if (args.Key == InputKey.Down)
            {
                resultList.SelectNext();
                UpdateView();
            }
            if (args.Key == InputKey.Up)
            {
                resultList.SelectPrevious();
                UpdateView();
            }

            if (args.Key == InputKey.Return || args.Key == InputKey.Return)
            {
                // Return raises SelectionChanged even when the selection has not changed, unlike
                // the click path below.
                Name = resultList.SelectedItem;
                InteractionContext.Keyboard.ReleaseFocus();
                InteractionContext.Mouse.ReleaseCapture();
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
        }
        public override void MouseClick(MouseStateEventArgs args)
        {
            base.MouseClick(args);
        }
        public override void MouseDown(MouseStateEventArgs args)
        {
            // change the origin to ones oriented at where THIS is located.
            args = args.Translate(-origin);
            // The list is open: a click either chooses a row or closes the list.
            if (InteractionContext.Mouse.IsCaptured(this))
            {


                if (this.arrayView.CheckHit(args.Position))
                {

                    // i is a row within the visible window, and SelectInRange maps it back to a
                    // data index.
                    for (int i = 0; i < this.arrayView.ElementCount; i++)
                    {
                        if (this.arrayView.Values.Children[i].CheckHit(args.Position))
                        {
                            int previousIndex = this.SelectedIndex;
                            resultList.SelectInRange(i);
                            UpdateView();
                            Name = resultList.SelectedItem;
                            InteractionContext.Keyboard.ReleaseFocus();
                            InteractionContext.Mouse.ReleaseCapture();
                            // Clicking the row that is already selected closes the list without
                            // raising the event.
                            if (this.SelectedIndex != previousIndex)
                            {
                                if (SelectionChanged != null)
                                    SelectionChanged(this, EventArgs.Empty);
                            }
                            return;
                        }
                    }
                }
                else
                {
                    // A click outside the list closes it and keeps the current selection.
                    InteractionContext.Mouse.ReleaseCapture();
                    InteractionContext.Keyboard.ReleaseFocus();
                }
                            
                return;

            }
            // The list is closed: a left click opens it and refreshes the rows.
            if (args.LeftButton)
            {
                InteractionContext.Keyboard.Focus(this);
                InteractionContext.Mouse.AcquireCapture(this, args);
                UpdateView();
            }
        }

        public override void MouseMove(MouseStateEventArgs mouseState)
        {
            base.MouseMove(mouseState);
        }
        public override void MouseWheel(MouseWheelStateEventArgs args)
        {
            base.MouseWheel(args);
            // The wheel scrolls and refreshes the rows even while the list is closed, so the next
            // opening shows the scrolled window.
            resultList.Scroll(-args.Delta);
            UpdateView();


        }
        public override void MouseUp(MouseStateEventArgs args)
        {

        }

        void UpdateView()
        {
            // Each row in the window gets its text, and rows past ElementCount are hidden. With 3
            // items and 5 rows, rows 3 and 4 are hidden.
            for (int i = 0; i < this.resultList.MaxDisplayElements; i++)
            {

                this.arrayView.Values.Children[i].BackgroundBrush =
                    i == resultList.SelectedRangeIndex ? eCustomBrush.WidgetSelectionBackGround : eCustomBrush.WidgetBackground;
                this.arrayView.Values.Children[i].Text = this.resultList.DisplayData[i];
                this.arrayView.Values.Children[i].IsVisible = i < resultList.ElementCount;

            }
        }
        protected override void OnDraw(IFlareUIRenderer renderer)
        {

            // This is recomputed on each draw, so the overlay and the click mapping follow the
            // button if it moves.
            this.origin = renderer.Origin + Bounds.BottomLeft;


            base.OnDraw(renderer);
            if (InteractionContext.Keyboard.IsFocused(this))
            {
                renderer.AttachOverlayTask(a =>
                {
                    DrawOverlay(a);
                });
            }
        }
        void DrawOverlay(IFlareUIRenderer renderer)
        {

            // Move is paired with Restore, and the alpha change with RestoreBackBrush, so later
            // drawing is not offset or faded.
            renderer.Move(this.origin.X, this.origin.Y);
            renderer.SetBackBrushAlpha(0.75f);
            this.arrayView.Draw(renderer);
            renderer.Restore();
            renderer.RestoreBackBrush();

        }
    }
}
