/*
 * An integer stepper laid out in a row as a minus button, a value label and a plus button. Each
 * button press moves Value by Step only if the result stays inside MinValue and MaxValue, then
 * updates the label and raises ValueChanged. SetValue and the range setters change Value and the
 * label without raising the event.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Hud.Base.Layout;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class NumericUpDown : StackPanel
	{
		// Fields
		private BangButton down;
		private BangButton up;
		private Label lblvalue;
		private int minvalue;
		private int maxvalue;

		// Events
		public event NumericUpDownEventHandler ValueChanged;

		// Methods
		public NumericUpDown(string name, Vector2 origin, int defaultvalue = 0, int min = -10, int max = 10, int step = 1) : base(origin, Orientation.Horizontal)
		{
			base.Name = name;
			this.Value = defaultvalue;
			this.Step = step;
			// The range setters may clamp Value through SetValue, which runs before the label
			// exists and so skips the label update.
			this.MinValue = min;
			this.MaxValue = max;
			this.down = new BangButton("-");
			// The label shows Value, which starts at defaultvalue unless min or max clamps it.
			this.lblvalue = new Label("", new RectangleF(0f, 0f, 40f, 20f), this.Value.ToString());
			this.up = new BangButton("+");
			this.down.ShowName = true;
			this.up.ShowName = true;
			this.down.Clicked += new EventHandler(this.DownButtonPressed);
			this.up.Clicked += new EventHandler(this.UpButtonPressed);
			base.AddChildren(true, this.down, this.lblvalue, this.up);
		}

		public void SetValue(int value)
		{
			if (this.Value != value)
			{
				this.Value = value;
				// Null only while the constructor is still setting the range.
				if (this.lblvalue != null)
				{
					this.lblvalue.Text = this.Value.ToString();
				}
			}
		}

		private void DownButtonPressed(object source, EventArgs args)
		{
			int newValue = this.Value - this.Step;
			// There is no partial step. With Value -9, Step 2 and MinValue -10, the result -11 is
			// below the minimum, so Value stays at -9 instead of clamping.
			if (newValue >= this.MinValue)
			{
				this.Value = newValue;
				this.lblvalue.Text = this.Value.ToString();
				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, new ControlEventArgs<NumericUpDown>(this));
				}
			}
		}

		private void UpButtonPressed(object source, EventArgs args)
		{
			int newValue = this.Value + this.Step;
			if (newValue <= this.MaxValue)
			{
				this.Value = newValue;
				this.lblvalue.Text = this.Value.ToString();
				if (this.ValueChanged != null)
				{
					this.ValueChanged(this, new ControlEventArgs<NumericUpDown>(this));
				}
			}
		}

		// Properties
		public int Value { get; private set; }

		public int Step { get; set; }

		public int MinValue
		{
			get
			{
				return this.minvalue;
			}
			set
			{
				this.minvalue = value;
				// Raising the minimum above Value pulls Value up to it. The new minimum is not
				// checked against MaxValue.
				if (this.Value < this.minvalue)
				{
					this.SetValue(this.minvalue);
				}
			}
		}

		public int MaxValue
		{
			get
			{
				return this.maxvalue;
			}
			set
			{
				this.maxvalue = value;
				if (this.Value > this.maxvalue)
				{
					this.SetValue(this.maxvalue);
				}
			}
		}
	}
}
