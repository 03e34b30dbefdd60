/*
 * Keeps one of a row or column of FlopButtons selected and tracks it as SelectedIndex. Selection
 * can come from a button's own ValueChanged, from arrow and Tab keys in PreviewKeyDown, or from
 * code. Each of these ends in the SelectedIndex setter, which sets the chosen button, resets the
 * rest and raises ValueChanged. Changing Orientation or ElementCount rebuilds all buttons through
 * the grid base. The selection is then applied again, but captions come back empty and must be set
 * again with SetLabels.
 */
namespace SeldaVik.UIKit
{
    using Core.Input;
    using Hud.Base.Layout;
    using System;
    using System.Linq;

    [System.Runtime.InteropServices.ComVisible(false)]public class RadioButton : AbstractGridControl<FlopButton>
    {
        private Orientation orientation;
        private bool showCaption = true;

        private int controlWidth;

        public event RadioButtonEventHandler ValueChanged;
        public event EventHandler OrientationChanged;
        public bool Cyclic = true;
        public event EventHandler LabelsChanged;

        private int selectedIndex;

        /// <summary>
        /// The base constructor already builds county buttons in one row and sets button 0. Because
        /// selectedIndex starts at 0, the assignment below changes no buttons and raises no event.
        /// </summary>
        public RadioButton(string name, int x, int y, int county, int controlWidth = 20)
            : base(name, x, y, 1, county)
        {
            SelectedIndex = 0;
            this.controlWidth = controlWidth;
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation != value)
                {
                    orientation = value;
                    // Horizontal lays the buttons out as 1 × n and vertical as n × 1, keeping the
                    // current count. The rebuilt buttons have only index 0 set, so SetButtons
                    // applies the real selection afterwards.
                    if (orientation == Orientation.Horizontal)
                    {
                        this.SetRowColumn(1, children.Count);
                        RaiseBoundsChanged();
                    }
                    else
                    {
                        this.SetRowColumn(children.Count, 1);
                        RaiseBoundsChanged();
                    }
                    this.SetButtons(selectedIndex);
                    if (OrientationChanged != null)
                    {
                        OrientationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public int ElementCount
        {
            set
            {
                if (orientation == Orientation.Horizontal)
                {
                    this.SetRowColumn(1, value);
                }
                else
                {
                    this.SetRowColumn(value, 1);
                    RaiseBoundsChanged();
                }
                // After a shrink the old index may point past the last button, so it falls back to
                // 0. For example, index 4 with a new count of 3 becomes 0.
                if (selectedIndex >= children.Count) SelectedIndex = 0;
                this.SetButtons(selectedIndex);
            }
        }
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // The equality check uses the raw value, before it is normalised. In cyclic mode
                // the value goes through Core.Utilities.InfiniteModIndexer with the button count.
                // Otherwise anything outside 0 to Children.Count - 1 throws.
                if (selectedIndex != value)
                {
                    if (Cyclic)
                    {
                        value = Core.Utilities.InfiniteModIndexer(value, Children.Count);
                    }
                    else
                    {
                        if (value < 0 || value >= Children.Count) throw new ArgumentOutOfRangeException("Selected", "Must be between 0 and Children.Count - 1");
                    }
                    // The buttons and the field are both updated before the event, so ValueChanged
                    // handlers see the new selection in both places.
                    this.SetButtons(value);
                    selectedIndex = value;

                    if (ValueChanged != null)
                    {
                        ValueChanged(this, new ControlEventArgs<RadioButton>(this));
                    }
                }
            }
        }

        private void SetButtons(int value)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (i == value)
                {
                    children[i].Set();
                }
                else
                {
                    children[i].Reset();
                }
            }
        }

        /// <summary>
        /// Captions are assigned by position. Fewer labels than buttons leave the remaining
        /// captions unchanged, while more labels than buttons make the list indexer throw.
        /// </summary>
        public void SetLabels(params string[] labels)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                this.children[i].Caption = labels[i];
            }
            if (LabelsChanged != null)
            {
                LabelsChanged(this, EventArgs.Empty);
            }
        }

        public string[] Labels => children.Select(s => s.Name).ToArray();

        public string SelectedText => children[SelectedIndex].Caption;

        public bool ShowCaption
        {
            set
            {
                this.showCaption = value;
                this.children.ForEach(fb => fb.ShowCaption = showCaption);
            }
        }

        public Func<RadioButton, KeyStateEventArgs, bool> PreviewKeyAction;
        public Func<RadioButton, MouseStateEventArgs, bool> MouseDownAction;

        /// <summary>
        /// A PreviewKeyAction that returns true consumes the key. Otherwise Tab, Right and Down
        /// step forward, and Shift+Tab, Left and Up step back. Other keys leave the index as it is,
        /// so the setter does nothing. Without Cyclic, a step past either end is dropped: with 3
        /// buttons at index 2, Right gives 3, which is ignored.
        /// </summary>
        public override void PreviewKeyDown(KeyStateEventArgs args)
        {
            if (PreviewKeyAction != null && PreviewKeyAction(this, args))
            {
                return;
            }

            var index = SelectedIndex;
            if (args.Key == InputKey.Tab)
            {
                if (args.Shift)
                {
                    index--;
                }
                else index++;
            }
            if (args.Key == InputKey.Left || args.Key == InputKey.Up)
            {
                index--;
            }

            if (args.Key == InputKey.Right || args.Key == InputKey.Down)
            {
                index++;
            }

            if (!Cyclic)
            {
                if (index >= 0 && index < Children.Count)
                {
                    SelectedIndex = index;
                }
            }
            else
            {
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// The base passes the press to the hit buttons first, so MouseDownAction runs only after
        /// any button has reacted.
        /// </summary>
        public override void MouseDown(MouseStateEventArgs args)
        {
            base.MouseDown(args);
            if (MouseDownAction != null && MouseDownAction(this, args))
            {
                return;
            }
        }

        public override void MouseMove(MouseStateEventArgs args)
        {
            base.MouseMove(args);

            // Hover state is refreshed on every move: buttons under the position get MouseEnter
            // and all others get MouseLeave.
            if (EnableUserInput)
            {
                for (int i = 0; i < children.Count; i++)
                {
                    FlopButton child = children[i];
                    if (child.CheckHit(args.Position)) child.MouseEnter();
                    else child.MouseLeave();
                }
            }
        }

        /// <summary>
        /// Each cell is a 20 × 20 FlopButton at the given offset with an empty caption, so the grid
        /// measures 20 per cell. Only the first cell starts set.
        /// </summary>
        protected override FlopButton CreateControl(float x, float y, int index)
        {
            var fb = new FlopButton("", new SharpDX.RectangleF(x, y, 20, 20), false);
            fb.ValueChanged += ButtonValueChanged;
            fb.ShowCaption = showCaption;

            if (index == 0) fb.Set();
            return fb;
        }

        /// <summary>
        /// When any button reports a change, every other button is reset and SelectedIndex moves to
        /// that button's position. The setter raises ValueChanged only if the index differs.
        /// </summary>
        private void ButtonValueChanged(object source, ControlEventArgs<FlopButton> args)
        {
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] != args.Control)
                {
                    children[i].Reset();
                }
                else
                {
                    SelectedIndex = i;
                }
            }
        }
    }
}
