/*
 * Lists strings from a data source in a column of elementCount clickable rows, beside a pair of
 * +/- buttons that scroll through them. Scan pulls the list from DataSource, and SetLabels fills
 * the rows starting at the current offset. Positions wrap modulo the list length, so short lists
 * repeat and negative offsets stay in range. Clicking a row resolves the same wrapped position
 * into SelectedText. Up and Down move the offset by one row or one page, bounded unless Cyclic is
 * set.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    public class ItemBrowser : StackPanel
    {
        Func<IReadOnlyList<string>> dataSource = () => new string[0];
        public Func<IReadOnlyList<string>> DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != value)
                {
                    dataSource = value;
                    Scan();
                }
            }
        }

        Func<string, string> formatter = (s) => s;
        public Func<string, string> Formatter
        {
            get { return formatter; }
            set
            {
                if (formatter != value)
                {
                    formatter = value;
                    SetLabels();
                }
            }
        }

        /// <summary>
        /// Index of the list item shown in the first row. Scan does not reset it.
        /// </summary>
        int offset = 0;
        int elementCount;

        public void Scan()
        {
            results = dataSource();
            SetLabels();
        }

        string value = "";

        public string SelectedText { get; set; }

        bool MultiPage { get { return results.Count > elementCount; } }

        StackPanel<BangButton> upDownPanel;
        StackPanel<LabelBang> selectionPanel;

        public ItemBrowser(Vector2 origin, int elementCount = 8) : base(origin, Orientation.Horizontal)
        {
            results = new string[0];
            this.elementCount = elementCount;
            SelectedText = "";

            selectionPanel = new StackPanel<LabelBang>(Vector2.Zero, Orientation.Vertical);

            for (int i = 0; i < elementCount; i++)
            {
                var l = new LabelBang(Vector2.Zero);
                // The row index is stored on the button so that ItemClicked can add the offset to
                // find the item.
                l.BangButton.UserData = i;
                l.BangButton.Clicked += ItemClicked;

                selectionPanel.AddChild(l);
            }

            upDownPanel = new StackPanel<BangButton>(Vector2.Zero, Orientation.Vertical);
            // Each button is half the selection column's height, so the pair matches the column.
            var upButton = new BangButton("+", new RectangleF(0, 0, 20, selectionPanel.Bounds.Height * 0.5f));
            var downButton = new BangButton("-", new RectangleF(0, 0, 20, selectionPanel.Bounds.Height * 0.5f));
            upButton.ShowName = true;
            downButton.ShowName = true;
            upDownPanel.AddChildren(true, upButton, downButton);

            AddChildren(true, upDownPanel, selectionPanel);
            upButton.Clicked += upValueChanged;
            downButton.Clicked += downValueChanged;
        }

        private void ItemClicked(object sender, EventArgs args)
        {
            var idx = (int)((IUIElement)sender).UserData + offset;


            if (results.Count == 0)
            {
                SelectedText = "";
                return;
            }

            // Wraps the same way as SetLabels. Example: with 5 results, offset -3 and row 1, idx
            // is -2. C# % keeps the sign, so k becomes -2 + 5 = 3.
            var k = idx % results.Count;
            if (k < 0)
                k += results.Count;
            SelectedText = results[k];
        }

        public bool Cyclic = false;
        public bool PerPage = false;

        public void Down()
        {
            if (Cyclic || offset + elementCount < results.Count)
            {
                if (!PerPage)
                    offset++;
                else
                {
                    offset += elementCount;
                    // Paging down stops at the last full page. Example: with 20 results and 8
                    // rows, offset 8 becomes 16, and because 16 + 8 > 20 it is set to 12.
                    offset = Cyclic || offset + elementCount <= results.Count ? offset : results.Count- elementCount;
                }
                SetLabels();
            }
        }

        public void Up()
        {
            if (Cyclic || offset > 0)
            {
                if (!PerPage)
                    offset--;
                else
                {
                    offset -= elementCount;
                    // Unless Cyclic is set, paging up never goes below 0. For example, offset 4
                    // becomes 0, not -4.
                    offset = Cyclic || offset >=0 ? offset : 0;
                }
                    
            }
            // Runs even when the offset did not move, unlike in Down.
            SetLabels();
        }

        private void downValueChanged(object sender, EventArgs args)
        {
            Down();
        }
        private void upValueChanged(object sender, EventArgs args)
        {
            Up();
        }

        IReadOnlyList<string> results;

        private void SetLabels()
        {
            if (results.Count > 0)
            {
                for (int i = 0; i < elementCount; i++)
                {
                    // With fewer results than rows the list repeats: 3 results in 8 rows show
                    // items 0, 1, 2, 0, 1, 2, 0, 1.
                    var j = (i + offset) % results.Count;
                    if (j < 0)
                        j += results.Count;
                    selectionPanel.Children[i].Label.Text = formatter(results[j]);
                }
            }
            else
            {
                for (int i = 0; i < elementCount; i++)
                {
                    selectionPanel.Children[i].Label.Text = "";
                }
            }

        }
        public string Value
        {
            get { return value; }
        }
    }
}
