using System;
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// A horizontal row of a read-only toggle, a text label and a numeric id.
    /// </summary>
    public class LabelStatus : StackPanel
    {
        /// <summary>
        /// occurring when the <see cref="NumericUpDown"/> part of the element triggered a value changed <see cref="NumericUpDownEventHandler"/>.
        /// </summary>
        public event LabelStatusChangedDelegate ValueChanged;

        private Label label;
        private ToggleButton toggleButton;
        private NumericUpDown numericUpDown;

        /// <summary>
        /// Gets or sets the status value of this status label.<br/>
        /// Value returns true for active and false for inactive.
        /// </summary>
        public bool Status
        {
            get { return toggleButton.Value; }
            set { toggleButton.Value = value; }
        }


        /// <summary>
        /// Gets or sets the current value of the id label.
        /// </summary>
        public int Id
        {
            get { return numericUpDown.Value; }
            set { numericUpDown.SetValue(value); }
        }


        /// <summary>
        /// Gets or sets the contents of the text label on this status key.
        /// </summary>
        public string Label
        {
            get { return label.Text; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Label");
                label.Text = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelStatus"/> class.
        /// </summary>
        /// <param name="origin">The origin start vector of this element.</param>
        public LabelStatus(Vector2 origin) : base(origin, Orientation.Horizontal)
        {

            toggleButton = new ToggleButton("", 0, 0, false);
            // Disabled so the status can be set only through code, not by clicking.
            toggleButton.Enabled = false;
            label = new Label("", 0, 0, "");
            // The id range is 0 to int.MaxValue.
            numericUpDown = new NumericUpDown("", Vector2.Zero, 0, 0, int.MaxValue);
            numericUpDown.ValueChanged += UpDownValueChanged;
            AddChildren(toggleButton, label, numericUpDown);
        }


        /// <summary>
        /// When an <see cref="NumericUpDown"/> Value changed, translates the event into an <see cref="LabelStatusChangedDelegate"/> event.
        /// </summary>
        /// <param name="source">The source <see cref="NumericUpDown"/>.</param>
        /// <param name="args">The event arguments.</param>
        private void UpDownValueChanged(object source, ControlEventArgs<NumericUpDown> args)
        {
            // Forwards only id changes; Status and Label changes raise no event.
            if (ValueChanged != null)
                ValueChanged.Invoke(this, new ControlEventArgs<LabelStatus>(this));
        }
    }
}
