/*
 * A grid of sliders that share one set of display and range settings. Each setting is kept in a
 * field, applied to every slider that CreateControl makes, and pushed to all existing sliders when
 * its setter runs. The group relays value changes from any slider through its own ValueChanged. It
 * also raises EndDrag when a drag ends on one of its sliders.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class SliderGroup : AbstractGridControl<Slider>
	{
		// Fields
		private bool showValue = true;
		private bool showActive = true;
		private float sliderWidth;
		private float minval;
		private float maxval;
		private SeldaVik.Hud.Base.Layout.Orientation orientation;
		private RectangleF padding;

		// Events
		public event EventHandler EndDrag;
		public event SliderEventHandler ValueChanged;

		// Methods
		public SliderGroup(string name, int x, int y, int countx, int county) : base(name, x, y, countx, county)
		{
			// Because these setters push to existing children, any sliders created before this
			// point also get the range 0 to 1.
			this.MinValue = 0f;
			this.MaxValue = 1f;
		}

		public void SetSlider(int index, float value)
		{
			// index is a flat position in the children list, matching the index that CreateControl
			// stores in each slider's UserData.
			base.children[index].Value = value;
		}

		public void SetSliders(float value)
		{
			base.children.ForEach(delegate(Slider s)
			{
				s.Value = value;
			});
		}

		public void SetDigitCount(int digitcount)
		{
			base.children.ForEach(delegate(Slider s)
			{
				s.DigitCount = digitcount;
			});
		}

		protected override Slider CreateControl(float x, float y, int index)
		{
			// Each slider starts at 0.5, and UserData records its index so the cell can be
			// identified from the slider.
			Slider slider = new Slider("", x, y, 0.5f);
			slider.UserData = index;
			slider.ValueChanged += new SliderEventHandler(this.SliderValueChanged);
			slider.Range.MinValue = this.MinValue;
			slider.Range.MaxValue = this.MaxValue;
			slider.Orientation = this.orientation;
			slider.PaddingRectangle = this.padding;
			slider.ShowValue = this.showValue;
			slider.ShowActiveArea = this.ShowActiveArea;
			slider.SliderWidth = this.sliderWidth;
			// The group subscribes to each slider's drag controller rather than the slider, so
			// SliderEndDrag receives the controller as its sender.
			slider.DragController.EndDrag += new EventHandler(this.SliderEndDrag);
			return slider;
		}

		private void SliderValueChanged(object sender, ControlEventArgs<Slider> args)
		{
			if (this.ValueChanged != null)
			{
				// Forwards the slider, not the group, as the sender.
				this.ValueChanged(sender, args);
			}
		}

		private void SliderEndDrag(object sender, EventArgs args)
		{
			// The sender must be a ValueDragController, or the cast throws. The loop confirms the
			// controller belongs to one of this group's sliders, and break limits EndDrag to one
			// raise per drag end.
			SeldaVik.UIKit.Controllers.ValueDragController dragController = (SeldaVik.UIKit.Controllers.ValueDragController) sender;
			for (int i = 0; i < base.children.Count; i++)
			{
				if (base.children[i].DragController == dragController)
				{
					if (this.EndDrag != null)
					{
						this.EndDrag(this, EventArgs.Empty);
					}
					break;
				}
			}
		}

		// Properties
		public float MaxValue
		{
			get
			{
				return this.maxval;
			}
			set
			{
				// There is no change check, so each assignment rewrites the range of every slider.
				this.maxval = value;
				base.children.ForEach(delegate(Slider s)
				{
					s.Range.MaxValue = this.maxval;
				});
			}
		}

		public float MinValue
		{
			get
			{
				return this.minval;
			}
			set
			{
				this.minval = value;
				base.children.ForEach(delegate(Slider s)
				{
					s.Range.MinValue = this.minval;
				});
			}
		}

		public SeldaVik.Hud.Base.Layout.Orientation Orientation
		{
			get
			{
				return this.orientation;
			}
			set
			{
				// Only a different value is pushed to the sliders.
				if (this.orientation != value)
				{
					this.orientation = value;
					base.children.ForEach(delegate(Slider s)
					{
						s.Orientation = this.orientation;
					});
				}
			}
		}

		public bool ShowActiveArea
		{
			get
			{
				return this.showActive;
			}
			set
			{
				if (this.showActive != value)
				{
					this.showActive = value;
					base.children.ForEach(delegate(Slider s)
					{
						s.ShowActiveArea = this.showActive;
					});
				}
			}
		}

		public bool ShowValue
		{
			get
			{
				return this.showValue;
			}
			set
			{
				if (this.showValue != value)
				{
					this.showValue = value;
					base.children.ForEach(delegate(Slider s)
					{
						s.ShowValue = this.showValue;
					});
				}
			}
		}

		public float SliderWidth
		{
			get
			{
				return this.sliderWidth;
			}
			set
			{
				if (this.sliderWidth != value)
				{
					this.sliderWidth = value;
					base.children.ForEach(delegate(Slider s)
					{
						s.SliderWidth = this.sliderWidth;
					});
				}
			}
		}

		public RectangleF Padding
		{
			get
			{
				return this.padding;
			}
			set
			{
				if (this.padding != value)
				{
					this.padding = value;
					base.children.ForEach(delegate(Slider s)
					{
						s.PaddingRectangle = this.padding;
					});
				}
			}
		}
	}
}
