/*
 * Arranges FlopButtons in a grid where each row works as its own radio group, and selectedIndices
 * keeps the chosen column of every row. Each button's UserData holds its flat index. From it,
 * ButtonValueChanged derives the row as index / ColumnCount, resets the other buttons of that row,
 * stores the clicked column and raises ValueChanged. New buttons in column 0 start set, matching
 * the zero entries of selectedIndices.
 */
using System;
using SharpDX.Direct2D1;


using SharpDX;
using SharpDX.Mathematics.Interop;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RadioButtonGrid : AbstractGridControl<FlopButton>
    {
        public event RadioGridButtonEventHandler ValueChanged;

        public event EventHandler LabelsChanged;

        int controlWidth;

        private bool showCaption = true;

        int[] selectedIndices = new int[0];

        public Func<RadioButtonGrid, KeyStateEventArgs, bool> PreviewKeyAction;
        public Func<RadioButtonGrid, MouseStateEventArgs, bool> MouseDownAction;

        /// <summary>
        /// Resets selectedIndices to one zero per row for index_count rows, so SelectedIndex then
        /// accepts inputid from 0 to index_count - 1. It then passes index_count and elements_count
        /// to SetRowColumn and raises a bounds change.
        /// </summary>
        public void SetElementCount(int elements_count, int index_count)
        {
            this.selectedIndices = new int[index_count];
            for (int i = 0; i < index_count; i++)
            {
                this.selectedIndices[i] = 0;
            }
            SetRowColumn(index_count, elements_count);
            RaiseBoundsChanged();
        }

        public int SelectedIndex(int inputid)
        {
            return selectedIndices[inputid];
        }

        /// <summary>
        /// Write-only; the stored flag is also read by CreateControl, so buttons made later match
        /// existing ones.
        /// </summary>
        public bool ShowCaption
        {
            set
            {
                this.showCaption = value;
                children.ForEach((fb) => fb.ShowCaption = showCaption);
            }
        }


        public RadioButtonGrid(string name, int x, int y, int county, int controlWidth = 20)
            : base(name, x, y, 1, county)
        {
            this.selectedIndices = new int[RowCount];
            this.controlWidth = controlWidth;
        }

        /// <summary>
        /// Labels go to children by flat index; more labels than children fails on indexing, while
        /// fewer leaves the rest unchanged.
        /// </summary>
        public void SetLabels(params string[] labels)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                children[i].Caption = labels[i];
            }
            if(LabelsChanged != null)
                LabelsChanged(this, EventArgs.Empty);
        }

        public override void PreviewKeyDown(KeyStateEventArgs args)
        {

        }

        public override void MouseDown(MouseStateEventArgs args)
        {
            base.MouseDown(args);
            if (MouseDownAction != null)
            {
                MouseDownAction(this, args);
                return;
            }
        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            base.MouseMove(args);
            // Hover is recomputed for every button on each move: entered under the pointer, left
            // elsewhere.
            if (EnableUserInput)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    FlopButton fb = children[i];
                    if (fb.CheckHit(args.Position))
                    {
                        fb.MouseEnter();
                    }
                    else
                    {
                        fb.MouseLeave();
                    }
                }
            }
            
        }


        protected override FlopButton CreateControl(float x, float y, int index)
        {
            var fb = new FlopButton("", new RectangleF((float)x, (float)y, 20, 20), false);
            fb.ValueChanged += ButtonValueChanged;
            fb.ShowCaption = showCaption;
            fb.UserData = index;
            var col = index % ColumnCount;

            if (col == 0)
                fb.Set();

            return fb;
        }

        private void ButtonValueChanged(object source, ControlEventArgs<FlopButton> args)
        {
            // With ColumnCount 4, a button with UserData 6 lies in row 1, column 2, and only row 1
            // buttons are reset or recorded.
            var t0 = (int)args.Control.UserData / ColumnCount;
            for (int i = 0; i < children.Count; i++)
            {
                var col = i % ColumnCount;
                var row = i / ColumnCount;

                if (children[i] != args.Control && t0 == row)
                {
                    children[i].Reset();
                }
                else if (t0 == row)
                {
                    selectedIndices[row] = col;
                }
            }



            if (ValueChanged != null)
                ValueChanged(this, new ControlEventArgs<RadioButtonGrid>(this));
        }
    }
}
