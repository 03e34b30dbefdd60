/*
 * A grid of labels that share one size and one alignment. SetLabel writes text by flat index, and
 * a change of Alignment is pushed to every label already created.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class LabelGroup : AbstractGridControl<Label>
	{
		// Fields
		private SeldaVik.Hud.Base.Layout.Alignment alignment;

		// Methods
		public LabelGroup(string name, int x, int y, int countx, int county) : base(name, x, y, countx, county)
		{
			// CreateControl reads these when it resizes each label, so they only size labels
			// created after they are set.
			this.ControlWidth = 100f;
			this.ControlHeight = 20f;
		}

		public void SetLabel(int index, string value)
		{
			// index is a flat position in the children list, and one outside that list throws.
			base.children[index].Text = value;
		}

		protected override Label CreateControl(float x, float y, int index)
		{
			Label label = new Label("", x, y, "");
			label.UserData = index;
			label.Alignment = this.alignment;
			label.Resize(this.ControlWidth, this.ControlHeight);
			return label;
		}

		// Properties
		public SeldaVik.Hud.Base.Layout.Alignment Alignment
		{
			get
			{
				return this.alignment;
			}
			set
			{
				if (this.alignment != value)
				{
					this.alignment = value;
					for (int i = 0; i < base.children.Count; i++)
					{
						base.children[i].Alignment = this.alignment;
					}
				}
			}
		}

		public float ControlWidth { get; set; }
		public float ControlHeight { get; set; }
	}
}
