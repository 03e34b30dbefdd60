/*
 * Shows a value of an enumeration type as a named text choice between step buttons, plus a button
 * that opens the full list. The file also holds a slider flanked by jump-to-end buttons, and a
 * button paired with a label. In EnumEditor, every route to a new value passes through Select: the
 * constructor, the Value setter, an edit in the text choice and the step buttons. Select keeps the
 * index, the parsed enum value and the text choice's key in step, and raises ValueChanged only
 * when the index changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using SeldaVik.Hud.Base;
using SeldaVik.Hud.Base.Layout;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class EnumEditor<TEnum> : StackPanel, IFocusableCollection where TEnum : struct
    {
        StackPanel mainControl;
        KeyedTextChoice selection;
        BangButton all, previous, next;
        string[] enumEntries;

        /// <summary>
        /// Only the text choice is offered for focus; the three buttons are not.
        /// </summary>
        public IEnumerable<IUIElement> FocusableItems 
        {
            get {
                yield return selection;
            }
        }

        public event EventHandler ValueChanged;

        /// <summary>
        /// Position in enumEntries of the current value; it is -1 only until the constructor's
        /// first Select call.
        /// </summary>
        int selectedIndex;
        TEnum selected;
        public TEnum Value {
            get { return selected; }
            // A name with no match in enumEntries falls back to the first entry, for example an
            // undefined number such as (TEnum)99, whose ToString gives "99".
            set {
                if (!selected.Equals(value))
                {
                    int index = Find(value.ToString());
                    if (index == -1)
                        index = 0;
                    Select(index);
                }
            }
        }

        public bool Cyclic;
        bool enabled = true;

        /// <summary>
        /// Disabling hides the step buttons and makes all three button handlers do nothing; the
        /// text choice itself is not changed here.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; next.IsVisible = enabled; previous.IsVisible = enabled; }
        }

        public EnumEditor(TEnum? defaultEnum)
            : base(Orientation.Horizontal)
        {
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("Type must be an enumeration");

            this.Spacing = 4;

            this.mainControl = new StackPanel(Orientation.Horizontal);

            // Names come in the order Enum.GetNames returns them, sorted by underlying value, and
            // that order defines what previous and next mean.
            enumEntries = Enum.GetNames(typeof(TEnum));

            previous = new BangButton("<");
            next = new BangButton(">");
            all = new BangButton("");

            all.View = new BangButtonDownView(all) { Size = 7, DrawBorders = false };
            selection = new KeyedTextChoice("", Vector2.Zero, "");
            selection.Resize(200, 20);
            // Each name is both key and shown text, so the key read back in Selection_ValueChanged
            // matches a name directly.
            selection.ChoicesSelector = () =>
                enumEntries.Select((s) => new Tuple<string, string>(s, s)).ToArray();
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
            mainControl.ResumeLayout();

            this.SuspendLayout();
            AddChild(previous);
            AddChild(mainControl);
            AddChild(next);
            ResumeLayout();

            // Starting at -1 makes the Select call below pass its index check, so selected and the
            // text choice are filled even for index 0.
            selectedIndex = -1;

            if (defaultEnum.HasValue)
            {
                var e = defaultEnum.Value;
                string value = e.ToString();
                var index = Find(value);
                if (index == -1)
                    index = 0;
                Select(index);
            }
            else
                Select(0);
        }

        void All_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                selection.ShowAll();
            }
        }

        /// <summary>
        /// A key that is not an enum name falls back to the first entry, so the editor always holds
        /// a defined value.
        /// </summary>
        private void Selection_ValueChanged(object source, ControlEventArgs<KeyedTextChoice> args)
        {
            int index = Find(selection.SelectedKey);
            if (index == -1)
                index = 0;
            Select(index);
        }
        int Find(string value)
        {
            for (int i = 0; i < enumEntries.Length; i++)
            {
                if (enumEntries[i] == value)
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// i must be a valid index into enumEntries. selectedIndex is updated before the text
        /// choice key is set. If that assignment raises the choice's ValueChanged, the re-entrant
        /// Select gets the same index and returns without raising ValueChanged twice.
        /// </summary>
        void Select(int i)
        {
            if (i != selectedIndex)
            {
                this.selectedIndex = i;

                var value = enumEntries[i];

                selected = (TEnum) Enum.Parse(typeof(TEnum), value);

                selection.SelectedKey = selected.ToString();
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }
        private void Previous_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                // With three entries at index 0, the step gives -1. Cyclic mode turns it into 2;
                // otherwise it becomes 0 and Select does nothing, since the index is unchanged.
                int index = selectedIndex - 1;
                if (Cyclic)
                    index = index >= 0 ? index : (enumEntries.Length - 1);
                else
                    index = index >= 0 ? index : 0;
                this.Select(index);
            }
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            if (Enabled)
            {
                // With three entries at index 2, the step gives 3; cyclic mode wraps to 0,
                // otherwise it is held at 2.
                int index = selectedIndex + 1;
                if (Cyclic)
                    index = index <= (enumEntries.Length - 1) ? index : 0;
                else
                    index = index <= (enumEntries.Length - 1) ? index : enumEntries.Length - 1;
                this.Select(index);
            }

        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class MinMaxSlider : StackPanel
    {
        private Slider slider;
        BangButton zeroButton, oneButton;

        public Slider Slider
        {
            get { return slider; }
        }

        public MinMaxSlider(string name, Vector2 origin)
            : base(origin, Orientation.Horizontal)
        {
            zeroButton = new BangButton("<");
            zeroButton.ShowName = true;
            // The end buttons jump the slider to the ends of its normalized range, 0 or 1.
            zeroButton.Clicked += (s, a) => { slider.NormalizedValue = 0; };

            slider = new Slider("", 0, 0, 0);

            oneButton = new BangButton(">");
            oneButton.ShowName = true;
            oneButton.Clicked += (s, a) => { slider.NormalizedValue = 1; };

            AddChildren(true, zeroButton, slider, oneButton);
        }

        /// <summary>
        /// Swaps the slider's width and height, so 100 by 20 becomes 20 by 100, and in vertical
        /// orientation adds the buttons in reverse order.
        /// </summary>
        protected override void OnOrientationChanged()
        {
            this.SuspendLayout();
            this.ClearChildren();
            slider.Resize(slider.Bounds.Height, slider.Bounds.Width);

            if (Orientation == Orientation.Horizontal)
            {
                AddChildren(true, zeroButton, slider, oneButton);
            }
            else
            {
                AddChildren(true, oneButton, slider, zeroButton);
            }
            this.ResumeLayout(false);
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class LabelBang : StackPanel
    {
        private readonly Label label;
        private readonly BangButton bangButton;

        public Label Label
        {
            get { return label; }
        }

        public BangButton BangButton
        {
            get { return bangButton; }
        }

        public LabelBang(Vector2 origin)
            : base(origin, Orientation.Horizontal)
        {
            this.bangButton = new BangButton();
            this.label = new Label("", 0, 0, "");
            this.label.AutoSize = false;
            this.label.Alignment = Alignment.MiddleLeft;
            this.AddChildren(true, bangButton, label);
        }
    }
}
