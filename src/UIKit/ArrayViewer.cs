/*
 * Shows a window of a read-only list as two label columns, row indices and formatted values.
 * ElementCount builds one fixed-size label per row in each column. UpdateData then writes
 * data[StartElement + row] into those labels and blanks the rows past the end of the list. Every
 * setter that changes the window, the list or the formatter leads into UpdateData. ShowIndex
 * removes or restores the index column by rebuilding the child list.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
    public class ArrayViewer<TItem> : StackPanel
    {
        bool showIndex;
        StackPanel<Label> indices;
        StackPanel<Label> values;
        /// <summary>
        /// Turns each item into its row text. The default uses Convert.ToString, so a null item
        /// shows as an empty string.
        /// </summary>
        Func<TItem, string> formatter;

        int startElement;
        int elementCount;

        IReadOnlyList<TItem> data;

        public StackPanel<Label> Values {  get { return values; } }

        /// <summary>
        /// Starts with the index column shown and elementCount empty rows.
        /// </summary>
        public ArrayViewer(int elementCount)
        {
            indices = new StackPanel<Label>(Orientation.Vertical);
            values = new StackPanel<Label>(Orientation.Vertical);
            formatter = item => Convert.ToString(item);
            data = new TItem[0];
            showIndex = true;
            AddChild(indices);
            AddChild(values);
            // Goes through the setter so the rows get built. With elementCount 0 the setter sees
            // no change, so no rows are created.
            ElementCount = elementCount;
        }
        
        public bool ShowIndex
        {
            get { return showIndex; }
            set
            {
                if(showIndex != value)
                {
                    showIndex = value;

                    SuspendLayout();
                    // Both columns are removed and values is added back last, so when the index
                    // column is shown it comes before the values in child order.
                    ClearChildren();
                    if (showIndex)
                        AddChild(indices);
                    AddChild(values);
                    

                    ResumeLayout(true);
                }
            }
        }

        public int ElementCount
        {
            get { return elementCount; }
            set
            {
                if(elementCount != value)
                {
                    elementCount = value;
                    // The old labels are discarded and a fresh set is built, so styling applied to
                    // earlier labels through Values does not carry over.
                    indices.ClearChildren();
                    values.ClearChildren();
                    indices.SuspendLayout();
                    values.SuspendLayout();
                    for (int i=0;i<elementCount;i++)
                    {
                        var l = new Label("", new RectangleF(0, 0, 120, 20), "");
                        l.Alignment = Alignment.MiddleLeft;
                        l.Padding = 1;
                        values.AddChild(l);

                        l = new Label("", new RectangleF(0, 0, 50, 20), "");
                        l.Alignment = Alignment.MiddleLeft;
                        l.Padding = 1;
                        indices.AddChild(l);
                    }
                    indices.ResumeLayout(true);
                    values.ResumeLayout(true);

                    



                    // New labels start empty, so the data is written into them again before layout
                    // is invalidated.
                    UpdateData();
                    InvalidateLayout();
                }
            }
        }
        public int StartElement
        {
            get { return startElement; }
            set
            {
                if(startElement != value)
                {
                    startElement = value;
                    UpdateData();
                }
            }
        }
        public IReadOnlyList<TItem> Data
        {
            set
            {
                // Compared by reference: assigning the same list again after changing its contents
                // does not refresh the rows.
                if(data != value)
                {
                    data = value;
                    UpdateData();
                }
            }
        }

        public Func<TItem, string> Formatter
        {
            set
            {
                if(formatter != value)
                {
                    formatter = value;
                    UpdateData();
                }
            }
        }

        private void UpdateData()
        {
            // A negative start is clamped to 0. Example: with 10 items, StartElement 7 and
            // ElementCount 5, rows 0-2 get items 7, 8 and 9 with indices "7", "8" and "9", and the
            // second loop blanks rows 3 and 4.
            var i = Math.Max(startElement, 0);
            var j = 0;
            for (; i < data.Count && j < elementCount; i++, j++)
            {
                values.Children[j].Text = formatter(data[i]);
                indices.Children[j].Text = i.ToString();
            }
            for(; j < elementCount; j++)
            {
                values.Children[j].Text = "";
                indices.Children[j].Text = "";
            }
        }

        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            InvalidateLayout();
        }
    }
}
