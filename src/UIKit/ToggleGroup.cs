/*
 * A grid of toggle buttons, all starting off, that can be read and set by flat index or by row and
 * column. Each button's value change is relayed through the group's ValueChanged, with the group
 * as sender.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ToggleGroup : AbstractGridControl<ToggleButton>
	{
		// Methods
		public ToggleGroup(string name, int x, int y, int countx, int county) : base(name, x, y, countx, county)
		{
		}

		public void SetToggle(int index, bool value)
		{
			base.children[index].Value = value;
		}

		/// <summary>
		/// colIndex must stay below ColumnCount; a larger value lands on a button in the next row
		/// instead of failing.
		/// </summary>
		public ToggleButton ElementAt(int rowIndex, int colIndex)
		{
			// Flat index is rowIndex * ColumnCount + colIndex, e.g. row 1, column 2 with ColumnCount 4
			// gives 6.
			return base.children[(rowIndex * base.ColumnCount) + colIndex];
		}

		public bool ValueAt(int rowIndex, int colIndex)
		{
			return base.children[(rowIndex * base.ColumnCount) + colIndex].Value;
		}

		protected override ToggleButton CreateControl(float x, float y, int index)
		{
			ToggleButton toggleButton = new ToggleButton("", x, y, false);
			toggleButton.UserData = index;
			toggleButton.ValueChanged += new ToggleButtonEventHandler(this.ButtonValueChanged);
			return toggleButton;
		}

		private void ButtonValueChanged(object source, ControlEventArgs<ToggleButton> args)
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, args);
			}
		}

		// Events
		public event ToggleButtonEventHandler ValueChanged;
	}
}
