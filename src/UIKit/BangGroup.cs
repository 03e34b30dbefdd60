/*
 * A grid of bang buttons in which each cell the base grid asks for is a default 20 by 20 button
 * tagged with its cell index in UserData.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class BangGroup : AbstractGridControl<BangButton>
	{
		// Methods
		public BangGroup(string name, int x, int y, int countx, int county) : base(name, x, y, countx, county)
		{
		}

		protected override BangButton CreateControl(float x, float y, int index)
		{
			BangButton bangButton = new BangButton();
			bangButton.UserData = index;
			return bangButton;
		}
	}
}
