/*
 * A grid of two-axis sliders, each created at (0.5, 0.5) with its line drawn and its index in
 * UserData. Their value changes are relayed through the group's ValueChanged. SetSliders and
 * SetDigitCount apply one setting to all of them.
 */
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class SliderXYGroup : AbstractGridControl<SliderXY>
	{
		// Methods
		public SliderXYGroup(string name, int x, int y, int countx, int county) : base(name, x, y, countx, county)
		{
		}

		public void SetSlider(int index, Vector2 value)
		{
			base.children[index].Value = value;
		}

		public void SetSliders(Vector2 value)
		{
			base.children.ForEach(delegate(SliderXY s)
			{
				s.Value = value;
			});
		}

		public void SetDigitCount(int digitcount)
		{
			base.children.ForEach(delegate(SliderXY s)
			{
				s.DigitCount = digitcount;
			});
		}

		protected override SliderXY CreateControl(float x, float y, int index)
		{
			SliderXY sliderXY = new SliderXY("", x, y, new Vector2(0.5f, 0.5f));
			sliderXY.UserData = index;
			sliderXY.ValueChanged += new SliderXYEventHandler(this.ControlValueChanged);
			sliderXY.DrawLine = true;
			return sliderXY;
		}

		// Events
		public event SliderXYEventHandler ValueChanged;

		// Methods
		private void ControlValueChanged(object source, ControlEventArgs<SliderXY> args)
		{
			if (this.ValueChanged != null)
			{
				// The sender is the group itself, while the event arguments still carry the slider
				// that changed.
				this.ValueChanged(this, args);
			}
		}
	}
}
