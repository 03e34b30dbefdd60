/*
 * A vertical list of LabelBang rows that each store a copy of the shared Input string. Clicking a
 * row's bang copies Input into Outputs at that row's index and shows the file name on the row's
 * label. Outputs and the rows are kept parallel by index.
 */
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using System.Collections.Generic;
using System.IO;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Selection list
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StringSelector : StackPanel
    {
        private int elementcount;

        public List<string> Outputs { get; set; }
        public string Input { get; set; }
        public int ElementCount
        {
            get { return elementcount; }
            set
            {
                // Changing the count rebuilds every row and resets all Outputs to empty strings,
                // so values stored earlier are lost.
                if (elementcount != value)
                {
                    elementcount = value;
                    this.SuspendLayout();
                    this.ClearChildren();
                    Outputs.Clear();
                    for (int index = 0; index < elementcount; index++)
                    {
                        LabelBang bang = new LabelBang(Vector2.Zero);
                        // The row index is kept in UserData, so one shared click handler can tell
                        // the rows apart.
                        bang.BangButton.UserData = index;
                        bang.BangButton.Clicked += OnBangClicked;
                        this.AddChild(bang);
                        Outputs.Add("");
                    }
                    this.ResumeLayout(true);
                }
            }
        }

        private void OnBangClicked(object sender, System.EventArgs e)
        {
            int index = (int)((BangButton)sender).UserData;
            Outputs[index] = Input;
            var bang = Children[index] as LabelBang;

            try
            {
                // For Input "samples\kick.wav" the label shows "kick.wav" while Outputs keeps the
                // full string; if GetFileName throws, the raw Input is shown instead.
                bang.Label.Text = Path.GetFileName(Input);
            }
            catch
            {
                bang.Label.Text = Input;
            }
        }

        public StringSelector(string name, string defaultvalue, int count)
            : base(Vector2.Zero, Orientation.Vertical)
        {
            // Outputs must exist before ElementCount is set, because the setter clears it.
            Outputs = new List<string>();
            Name = name;
            Input = defaultvalue;
            ElementCount = count;
        }
    }	
}
