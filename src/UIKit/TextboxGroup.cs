/*
 * Builds a grid of text boxes through the base grid control, which calls CreateControl for each
 * cell. Any box's ValueChanged is re-raised as the group's own event, with the group as sender.
 */
using System.Runtime.InteropServices;
using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// 输入框组。
    /// </summary>
    [ComVisible(false)]
    public class TextboxGroup : AbstractGridControl<TextBox>
    {
        public TextboxGroup(string name, int x, int y, int countx, int county)
            : base(name, x, y, countx, county)
        {
        }

        public void SetValue(int index, string value)
        {
            children[index].Text = value;
        }

        public TextBox ElementAt(int rowIndex, int colIndex)
        {
            // The flat index is rowIndex * RowCount + colIndex; with RowCount 3, row 1, column 2
            // gives child 5.
            return children[rowIndex * this.RowCount + colIndex];
        }

        public string ValueAt(int rowIndex, int colIndex)
        {
            return children[rowIndex * this.RowCount + colIndex].Text;
        }

        protected override TextBox CreateControl(float x, float y, int index)
        {
            var textbox = new TextBox("");
            // The box keeps its creation index in UserData.
            textbox.UserData = index;
            textbox.ValueChanged += ButtonValueChanged;
            return textbox;
        }

        public event EventHandler ValueChanged;

        private void ButtonValueChanged(object source, ControlEventArgs<TextBox> args)
        {
            // The event is raised only when it has subscribers.
            if (this.ValueChanged != null)
            {
                this.ValueChanged(this, args);
            }
        }
    }
}
