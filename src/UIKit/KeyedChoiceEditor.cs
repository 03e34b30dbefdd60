/*
 * A horizontal picker over key/label pairs, laid out as a "<" button, a KeyedTextChoice with a
 * drop-down button, and a ">" button. selectedIndex holds the current choice, and every change is
 * routed through Select. Select pushes the key into the choice box and raises ValueChanged only
 * when the index actually moves. Picks made inside the box return through Selection_ValueChanged,
 * which maps the key back to an index.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class KeyedChoiceEditor : StackPanel, IFocusableCollection
    {
        private StackPanel mainControl;
        private KeyedTextChoice selection;
        private BangButton all;
        private BangButton previous;
        private BangButton next;
        public event EventHandler ValueChanged;
        public Tuple<string, string>[] enumEntries;
        public int selectedIndex;
        public bool Cyclic;
        private bool enabled;

        /// <summary>
        /// Only the text choice takes focus; the three buttons are left out.
        /// </summary>
        public IEnumerable<IUIElement> FocusableItems
        {
            get
            {
                yield return selection;
            }
        }

        public string Selectedkey
        {
            get { return enumEntries[selectedIndex].Item1; }
            set 
            {
                // An unknown key falls back to the first entry rather than leaving the index
                // unchanged.
                int i = Find(value);

                if (i == -1) 
                    i = 0;

                if (i != selectedIndex)
                {
                    Select(i);
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return enabled;
            }

            // This hides only the arrow buttons; the drop-down button stays visible, but
            // All_Clicked ignores it while disabled.
            set
            {
                enabled = value;

                next.IsVisible = enabled;
                previous.IsVisible = enabled;
            }
        }

        public KeyedChoiceEditor(Tuple<string,string>[] enumEntries)
            : base(Orientation.Horizontal)
        {
            Spacing = 4;
            mainControl = new StackPanel(Orientation.Horizontal);

            this.enumEntries = enumEntries;
            previous = new BangButton("<");
            next = new BangButton(">");
            all = new BangButton("");
            enabled = true;

            all.View = new BangButtonDownView(all) { Size = 7, DrawBorders = false };

            selection = new KeyedTextChoice("", Vector2.Zero, "");
            selection.Resize(200, 20);
            // The lambda reads the field each time it runs, so assigning a new array to
            // enumEntries changes the offered choices.
            selection.ChoicesSelector = () => this.enumEntries;
            selection.ValueChanged += Selection_ValueChanged;
            selection.DrawBorders = false;

            previous.ShowName = true;
            next.ShowName = true;

            previous.Clicked += Previous_Clicked;
            next.Clicked += Next_Clicked;
            all.Clicked += All_Clicked;

            mainControl.SuspendLayout();
            mainControl.AddChild(selection);
            mainControl.AddChild(all);
            mainControl.ResumeLayout(true);

            SuspendLayout();
            AddChild(previous);
            AddChild(mainControl);
            AddChild(next);
            ResumeLayout(true);
            
            // The index is set directly instead of through Select, so no ValueChanged fires during
            // construction. An empty entries array throws on the next line.
            selectedIndex = 0;
            selection.SelectedKey = this.enumEntries[0].Item1;
        }

        void All_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
                selection.ShowAll();
        }

        void Selection_ValueChanged(object source, ControlEventArgs<KeyedTextChoice> args)
        {
            int i = Find(selection.SelectedKey);

            if (i == -1) i = 0;

            // Passing index 0 on a miss keeps the editor on a valid entry.
            Select(i);
        }

        int Find(string value)
        {
            for (int i = 0; i < enumEntries.Length; i++)
            {
                if (enumEntries[i].Item1 == value) return i;
            }
            return -1;
        }

        private void Select(int i)
        {
            if (i != selectedIndex)
            {
                // The index is updated before the key is pushed to the choice box. If that push
                // re-enters through Selection_ValueChanged, the index already matches and Select
                // returns without raising the event again.
                selectedIndex = i;
                selection.SelectedKey = enumEntries[selectedIndex].Item1;
                if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
            }
        }

        void Previous_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                int i = selectedIndex - 1;
                // With 3 entries at index 0, cyclic mode wraps to 2; otherwise the index stays at
                // 0 and Select does nothing.
                if (Cyclic)
                {
                    i = (i >= 0) ? i : enumEntries.Length - 1;
                }
                else
                {
                    i = (i >= 0) ? i : 0;
                }
                Select(i);
            }
        }

        void Next_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                int i = selectedIndex + 1;
                // With 3 entries at index 2, cyclic mode wraps to 0; otherwise it stays at 2.
                if (Cyclic)
                {
                    i = (i <= enumEntries.Length - 1) ? i : 0;
                }
                else
                {
                    i = (i <= enumEntries.Length - 1) ? i : enumEntries.Length - 1;
                }
                Select(i);
            }
        }
    }
}
