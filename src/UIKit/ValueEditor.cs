/*
 * A numeric field control that pairs a decimal-masked TextBox with a small drag button, plus a
 * grid of such fields that mirrors their values into a float array. ValueEditor keeps its number
 * in val and has three ways to change it. Typed text is committed through TextField_EndEdit. Arrow
 * keys step the number. Dragging the button runs an InfiniteMouseDragController, whose
 * CurrentValue is written back. A change to Value rewrites the text rounded to Digits and raises
 * ValueChanged. ValueEditorGroup builds one editor per grid cell and pushes shared settings to
 * every child. It copies each child's value into its array slot on that child's events, using the
 * index stored in UserData.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Core.Input;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.UIKit.D2D;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SeldaVik.UIKit
{
	[ComVisible(false)]
	public class ValueEditor : SingleControlBase, IFocusableCollection
	{
		/// <summary>
		/// Draws the drag button only while it is visible: a fill, then a border in the style's
		/// border width.
		/// </summary>
		public class PressButtonView2 : IElementRenderView<PressButton>
		{
			private readonly PressButton control;

			public PressButtonView2(PressButton control)
			{
				if (control == null)
				{
					throw new ArgumentNullException("control");
				}
				this.control = control;
			}

			public void Draw(IFlareUIRenderer renderer)
			{
				if (control.IsVisible)
				{
					RectangleF bounds = control.Bounds;
					// Pressed wins over hover; with neither, the light background is kept.
					eCustomBrush brush = eCustomBrush.WidgetBackgroundLight;
					if (control.IsPressed)
					{
						brush = eCustomBrush.WidgetForeground;
					}
					else if (control.IsHover)
					{
						brush = eCustomBrush.WidgetHover;
					}
					renderer.FillRectangle(bounds, brush);
					renderer.DrawRectangle(bounds, eCustomBrush.WidgetBorder, renderer.CurrentStyle.BorderWidth);
				}
			}
		}

		public TextBox textField;

		public PressButton valueDragButton;

		private float val;

		/// <summary>
		/// Base amount for one arrow-key step before the modifier multiplier; the StepSize setter
		/// also copies it to the drag controller's BaseSpeed.
		/// </summary>
		private float stepSize = 0.01f;

		/// <summary>
		/// Null means no floor; otherwise it is the lowest step that ArrowKeys and RenderOverlay
		/// will use, and it is forwarded to the drag controller.
		/// </summary>
		private float? minStepSize;

		private InfiniteMouseDragController dragController;

		private bool clampValue;

		private PressButtonView2 dragButtonView;

		/// <summary>
		/// Renderer origin saved in OnDraw during a drag, so RenderOverlay can move to the same
		/// place when it runs.
		/// </summary>
		private Vector2 currentTransform;

		public event EventHandler ValueChanged;

		public event EventHandler BeginEdit;

		public event EventHandler EndEdit;

		public bool HideCursor
		{
			get;
			set;
		}

		public int Digits
		{
			get;
			set;
		}

		public float MinValue
		{
			get;
			set;
		}

		public float MaxValue
		{
			get;
			set;
		}

		public bool ShowSlider
		{
			get;
			set;
		}

		public float? MinStepSize
		{
			get
			{
				return minStepSize;
			}
			set
			{
				if (minStepSize != value)
				{
					minStepSize = value;
					dragController.MinStepSize = minStepSize;
				}
			}
		}

		public float StepSize
		{
			get
			{
				return stepSize;
			}
			set
			{
				if (stepSize != value)
				{
					stepSize = value;
					dragController.BaseSpeed = stepSize;
				}
			}
		}

		/// <summary>
		/// Writes the drag controller directly and leaves stepSize alone, so arrow keys are not
		/// affected; a later StepSize change overwrites it.
		/// </summary>
		public float SliderBaseSpeed
		{
			get
			{
				return dragController.BaseSpeed;
			}
			set
			{
				dragController.BaseSpeed = value;
			}
		}

		public TextBox TextField
		{
			get
			{
				return textField;
			}
		}

		public bool ClampValue
		{
			get
			{
				return clampValue;
			}
			// Assigning val back to Value runs the setter again, so turning clamping on pulls an
			// out-of-range value inside at once: val 1500 with MaxValue 1000 becomes 1000 and
			// raises ValueChanged.
			set
			{
				if (clampValue != value)
				{
					clampValue = value;
					Value = val;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public float Value
		{
			get
			{
				return val;
			}
			// An equal value returns early, with no text update and no event. The text is rounded
			// to Digits, so 0.123456 with Digits 4 shows 0.1235.
			set
			{
				float newValue = value;
				if (clampValue)
				{
					newValue = MathUtil.Clamp(newValue, MinValue, MaxValue);
				}
				if (val != newValue)
				{
					val = newValue;
					textField.Text = Math.Round(Value, Digits).ToString();
					RaiseValueChanged();
				}
			}
		}

		public float TextWidth
		{
			get
			{
				return textField.Bounds.Width;
			}
			// Widths below 20 are raised to 20. The text field sits at x 0, the 20 by 20 button
			// sits right after it, and this control becomes their combined width, 20 high.
			set
			{
				value = ((value >= 20f) ? value : 20f);
				if (textField.Bounds.Width != value)
				{
					textField.Bounds = new RectangleF(0f, 0f, value, 20f);
					valueDragButton.Bounds = new RectangleF(value, 0f, 20f, 20f);
					Bounds = new RectangleF(Bounds.Left, Bounds.Top, textField.Bounds.Width + valueDragButton.Bounds.Width, textField.Bounds.Height);
				}
			}
		}

		/// <summary>
		/// Gets the focusable items.
		/// </summary>
		/// <value>The focusable items.</value>
		public System.Collections.Generic.IEnumerable<IUIElement> FocusableItems
		{
			// Only the text field takes part in focus cycling; the drag button never does.
			get
			{
				yield return textField;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UIKit.ValueEditor"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="value">The value.</param>
		public ValueEditor(int width, float value)
		{
			// Set on the field directly, so construction raises no ValueChanged, and the first
			// text is the unrounded value.
			val = value;
			textField = new TextBox("", 0f, 0f, value.ToString(), eTextMask.Decimal);
			textField.DrawBorder = false;
			textField.IsMultiline = false;
			// ArrowKeys returns true for Up and Down and false for every other key.
			textField.customPreviewKeyHandler = ArrowKeys;
			valueDragButton = new PressButton("", textField.Bounds.Width, 0f, false);
			dragButtonView = new PressButtonView2(valueDragButton);
			dragController = new InfiniteMouseDragController();
			dragController.BeginDrag += delegate
			{
				RaiseBeginEdit();
			};
			dragController.EndDrag += delegate
			{
				RaiseEndEdit();
			};
			dragController.ValueChanged += DragValueChanged;
			Digits = 4;
			textField.EndEdit += TextField_EndEdit;
			// textField must already exist here because TextWidth reads and sets its bounds. The
			// last three lines lay out again with width as given, without the 20 minimum.
			TextWidth = width;
			MinValue = -1000f;
			MaxValue = 1000f;
			HideCursor = true;
			textField.EnterOnClick = true;
			textField.Bounds = new RectangleF(0f, 0f, width, 20f);
			valueDragButton.Bounds = new RectangleF(width, 0f, 20f, 20f);
			Bounds = new RectangleF(Bounds.Left, Bounds.Top, textField.Bounds.Width + valueDragButton.Bounds.Width, textField.Bounds.Height);
		}

		private bool ArrowKeys(KeyStateEventArgs args)
		{
			// The step is scaled by the modifier multiplier, then floored: stepSize 0.01 with a
			// multiplier of 10 gives 0.1, and with MinStepSize 0.5 it gives 0.5.
			float step = stepSize * args.Modifiers.GetMultiplier();
			if (minStepSize.HasValue)
			{
				step = Math.Max(step, minStepSize.Value);
			}
			if (args.Key == InputKey.Down)
			{
				Value -= step;
				// Rewrites the text even when clamping left Value unchanged, for example when it
				// already sits at MaxValue.
				textField.Text = Math.Round(Value, Digits).ToString();
				return true;
			}
			if (args.Key == InputKey.Up)
			{
				Value += step;
				textField.Text = Math.Round(Value, Digits).ToString();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Commits the current text as if editing had ended; the group calls it before moving focus
		/// on Tab.
		/// </summary>
		public void Validate()
		{
			TextField_EndEdit(this, EventArgs.Empty);
		}

		/// <summary>
		/// On a failed parse nothing changes and the typed text stays. On success ValueChanged is
		/// raised here as well as by the setter when the value differs, so listeners may get it
		/// twice; EndEdit follows.
		/// </summary>
		private void TextField_EndEdit(object sender, EventArgs e)
		{
			float val;
			if (ValueExpressionBuilder.TryGetValue(textField.Text, out val))
			{
				Value = val;
				textField.Text = Math.Round(Value, Digits).ToString();
				RaiseValueChanged();
				RaiseEndEdit();
			}
		}

		private void DragValueChanged(object sender, EventArgs e)
		{
			// Goes through the Value setter, so clamping also applies to dragged values.
			Value = dragController.CurrentValue;
			textField.Text = Math.Round(Value, Digits).ToString();
		}

		public override void OnLostFocus()
		{
			valueDragButton.Cancel();
		}

		public override void MouseDown(MouseStateEventArgs args)
		{
			// The text field takes precedence. A drag starts only with the left button on the drag
			// button, from the current Y and Value.
			if (textField.CheckHit(args.X, args.Y))
			{
				textField.MouseDown(args);
			}
			else if (valueDragButton.CheckHit(args.X, args.Y) && args.LeftButton)
			{
				dragController.Begin((int)args.Y, Value, HideCursor, this);
			}
		}

		public override void MouseMove(MouseStateEventArgs args)
		{
			// An active drag takes every move while the left button is held and passes along the
			// keyboard modifiers. Otherwise, hovering the button shows it pressed, and leaving it
			// clears that state.
			if (dragController.IsDragging && args.LeftButton)
			{
				dragController.Move((int)args.Y, InteractionContext.Keyboard.ModifierKeys);
			}
			else if (textField.CheckHit(args.X, args.Y))
			{
				textField.MouseMove(args);
			}
			else if (valueDragButton.CheckHit(args.X, args.Y))
			{
				valueDragButton.Press();
			}
			else
			{
				valueDragButton.Cancel();
			}
		}

		public override void MouseUp(MouseStateEventArgs args)
		{
			// A drag that is running is ended first. In every case the button's pressed state is
			// cleared afterwards.
			if (dragController.IsDragging)
			{
				dragController.End((int)args.Y);
			}
			else if (textField.CheckHit(args.X, args.Y))
			{
				textField.MouseUp(args);
			}
			valueDragButton.Cancel();
		}

		private void RaiseValueChanged()
		{
			if (this.ValueChanged != null)
			{
				this.ValueChanged(this, EventArgs.Empty);
			}
		}

		private void RaiseBeginEdit()
		{
			if (this.BeginEdit != null)
			{
				this.BeginEdit(this, EventArgs.Empty);
			}
		}

		private void RaiseEndEdit()
		{
			if (this.EndEdit != null)
			{
				this.EndEdit(this, EventArgs.Empty);
			}
		}

		protected override void OnDraw(IFlareUIRenderer renderer)
		{
			RectangleF bounds = Bounds;
			float x = bounds.X;
			bounds = Bounds;
			// Moves the renderer to this control's position so the children draw in local
			// coordinates; the Restore at the end undoes it.
			renderer.Move(x, bounds.Y, false);
			if (textField.HasFocus || !ShowSlider)
			{
				textField.ShowBackGround = true;
				textField.Draw(renderer);
			}
			else
			{
				textField.ShowBackGround = false;
				RectangleF fieldBounds = textField.Bounds;
				// Slider fill width maps Value from MinValue..MaxValue onto 0..width, clamped:
				// Value 0 in -1000..1000 on an 80-wide field gives 40.
				float fillWidth = ValueMap.MapClamp(Value, MinValue, MaxValue, 0f, fieldBounds.Width);
				renderer.FillRectangle(fieldBounds, eCustomBrush.WidgetBackground);
				RectangleF rectangle = textField.Bounds;
				rectangle.Width = fillWidth;
				renderer.FillRectangle(rectangle, eCustomBrush.WidgetForeground);
				textField.Draw(renderer);
			}
			// Set from the drag state each frame, so the button stays drawn as pressed during a
			// drag even after the cursor leaves it.
			valueDragButton.IsPressed = dragController.IsDragging;
			dragButtonView.Draw(renderer);
			// The arrows need the concrete Direct2D renderer; the cast throws InvalidCastException
			// for any other IFlareUIRenderer.
			FlareD2DRenderer flareD2DRenderer = (FlareD2DRenderer)renderer;
			using (PathGeometry geometry = flareD2DRenderer.CreatePathGeometry())
			{
				using (GeometrySink geometrySink = geometry.Open())
				{
					bounds = valueDragButton.Bounds;
					Vector2 center = bounds.Center;
					// Two filled triangles, each 10 wide: one pointing down below the center (from
					// y+2 to y+7) and one pointing up above it.
					geometrySink.BeginFigure(new Vector2(center.X - 5f, center.Y + 2f), FigureBegin.Filled);
					geometrySink.AddLine(new Vector2(center.X + 5f, center.Y + 2f));
					geometrySink.AddLine(new Vector2(center.X, center.Y + 7f));
					geometrySink.EndFigure(FigureEnd.Closed);
					geometrySink.BeginFigure(new Vector2(center.X - 5f, center.Y - 2f), FigureBegin.Filled);
					geometrySink.AddLine(new Vector2(center.X + 5f, center.Y - 2f));
					geometrySink.AddLine(new Vector2(center.X, center.Y - 7f));
					geometrySink.EndFigure(FigureEnd.Closed);
					geometrySink.Close();
					flareD2DRenderer.FillGeometry(geometry, eCustomBrush.WidgetBackground);
					flareD2DRenderer.DrawGeometry(geometry, eCustomBrush.WidgetBorder, renderer.CurrentStyle.BorderWidth);
				}
			}
			renderer.DrawRectangle(textField.Bounds, eCustomBrush.WidgetBorder, renderer.CurrentStyle.BorderWidth);
			// The overlay is attached only while dragging.
			if (dragController.IsDragging)
			{
				currentTransform = renderer.Origin;
				renderer.AttachOverlayTask(RenderOverlay);
			}
			renderer.Restore();
		}

		private void RenderOverlay(IFlareUIRenderer renderer)
		{
			// Computes the same step as ArrowKeys, but reads the modifiers from the OS cursor.
			float step = stepSize * OSManager.Cursor.ModifierKeys.GetMultiplier();
			if (minStepSize.HasValue)
			{
				step = Math.Max(step, minStepSize.Value);
			}
			renderer.Move(currentTransform.X, currentTransform.Y, absolute: false);
			RectangleF bounds = valueDragButton.Bounds;
			// A box 2 px right of the button and four times its width (80 for a 20-wide button),
			// drawn at 75% background alpha.
			bounds.X += bounds.Width + 2f;
			bounds.Width *= 4f;
			renderer.SetBackBrushAlpha(0.75f);
			renderer.FillRectangle(bounds, eCustomBrush.WidgetBackground);
			renderer.DrawText(step.ToString(), bounds, Alignment.MiddleCenter, eCustomBrush.WidgetText);
			renderer.RestoreBackBrush();
			renderer.Restore();
		}
	}
	
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ValueEditorGroup : AbstractGridControl<ValueEditor>
	{
		private float stepSize;

		private float minValue;

		private float maxValue;

		private bool hideCursor;

		private bool showSlider;

		private bool clampValue;

		private int digits;

		private int controlWidth;

		private float sliderSpeed;

		/// <summary>
		/// One slot per child, in the same row-major order as the UserData indices; the Tb_
		/// handlers and SetValue keep it current.
		/// </summary>
		private float[] value;

		public event EventHandler ValueChanged;

		public event EventHandler BeginEdit;

		public event EventHandler EndEdit;

		public event System.EventHandler ControlsUpdated;

		public bool HideCursor
		{
			get
			{
				return hideCursor;
			}
			set
			{
				if (hideCursor != value)
				{
					hideCursor = value;
					for (int i = 0; i < Children.Count; i++)
					{
						Children[i].HideCursor = hideCursor;
					}
				}
			}
		}

		public float MinValue
		{
			get
			{
				return minValue;
			}
			set
			{
				if (minValue != value)
				{
					minValue = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].MinValue = minValue;
					}
				}
			}
		}

		public float MaxValue
		{
			get
			{
				return maxValue;
			}
			set
			{
				if (maxValue != value)
				{
					maxValue = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].MaxValue = maxValue;
					}
				}
			}
		}

		public int Digits
		{
			get
			{
				return digits;
			}
			set
			{
				if (digits != value)
				{
					digits = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].Digits = digits;
					}
				}
			}
		}

		public bool ShowSlider
		{
			get
			{
				return showSlider;
			}
			set
			{
				if (showSlider != value)
				{
					showSlider = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].ShowSlider = showSlider;
					}
				}
			}
		}

		public bool ClampValue
		{
			get
			{
				return clampValue;
			}
			set
			{
				if (clampValue != value)
				{
					clampValue = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].ClampValue = clampValue;
					}
				}
			}
		}

		public int ControlWidth
		{
			get
			{
				return controlWidth;
			}
			set
			{
				if (controlWidth != value)
				{
					// Sets every child's text width, then lays the grid out again.
					controlWidth = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].TextWidth = controlWidth;
					}
					MoveChildren();
				}
			}
		}

		public float SliderSpeed
		{
			get
			{
				return sliderSpeed;
			}
			set
			{
				if (sliderSpeed != value)
				{
					sliderSpeed = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].SliderBaseSpeed = sliderSpeed;
					}
				}
			}
		}

		public float StepSize
		{
			get
			{
				return stepSize;
			}
			set
			{
				if (stepSize != value)
				{
					stepSize = value;
					for (int i = 0; i < children.Count; i++)
					{
						children[i].StepSize = stepSize;
					}
				}
			}
		}

		/// <summary>
		/// Places children row by row, each row 20 high, with x advancing by each child's width.
		/// The total width is the first child's width times ColumnCount: 80-wide text plus a 20
		/// button over 2 columns and 3 rows gives 200 by 60. children[0] must exist.
		/// </summary>
		public void MoveChildren()
		{
			float y = 0f;
			int index = 0;
			for (int i = 0; i < RowCount; i++)
			{
				float x = 0f;
				for (int j = 0; j < ColumnCount; j++)
				{
					ValueEditor valueEditor = children[index];
					valueEditor.Move(x, y);
					x += valueEditor.Bounds.Width;
					index++;
				}
				y += 20f;
			}
			this.Resize(ColumnCount * children[0].Bounds.Width, y);
			RaiseBoundsChanged();
		}

		public void SetValues(float[] values)
		{
			// Writes values.Length entries, so the array must not be longer than the grid.
			for (int i = 0; i < values.Length; i++)
			{
				SetValue(i, values[i]);
			}
		}

		public void SetValue(int index, float value)
		{
			// If the child's setter changes the value, for example by clamping, Tb_ValueChanged
			// writes the result back over this slot.
			this.value[index] = value;
			children[index].Value = value;
		}

		/// <summary>
		/// The array is resized to rowcount times columncount. Old entries are read through a
		/// Spread built over the old array; on the first call every child is set to zero.
		/// ControlsUpdated is raised afterwards.
		/// </summary>
		public override void SetRowColumn(int rowcount, int columncount)
		{
			base.SetRowColumn(rowcount, columncount);
			if (value != null)
			{
				Spread<float> spread = new Spread<float>(value);
				value = new float[rowcount * columncount];
				for (int i = 0; i < value.Length; i++)
				{
					value[i] = spread[i];
					children[i].Value = spread[i];
				}
			}
			else
			{
				value = new float[rowcount * columncount];
				for (int j = 0; j < value.Length; j++)
				{
					children[j].Value = value[j];
				}
			}
			if (ControlsUpdated != null)
			{
				ControlsUpdated(this, EventArgs.Empty);
			}
		}

		protected override ValueEditor CreateControl(float x, float y, int index)
		{
			// UserData holds the index that the Tb_ handlers use. TextWidth then replaces the
			// width passed to the constructor. StepSize, SliderSpeed and HideCursor are not
			// applied here.
			ValueEditor valueEditor = new ValueEditor(controlWidth + 20, 0f);
			valueEditor.Move(x, y);
			valueEditor.UserData = index;
			valueEditor.ClampValue = clampValue;
			valueEditor.Digits = digits;
			valueEditor.MinValue = minValue;
			valueEditor.MaxValue = maxValue;
			valueEditor.ShowSlider = showSlider;
			valueEditor.TextWidth = controlWidth;
			valueEditor.ValueChanged += Tb_ValueChanged;
			valueEditor.BeginEdit += Tb_BeginEdit;
			valueEditor.EndEdit += Tb_EndEdit;
			valueEditor.TextField.OnTabNext += TextField_OnTabNext;
			valueEditor.TextField.OnTabPrevious += TextField_OnTabPrevious;
			return valueEditor;
		}

		public float[] Value => value;

		public ValueEditorGroup(float x, float y, int countx, int county) : base("", x, y, countx, county)
		{
			// controlWidth, sliderSpeed and stepSize are set on the fields, so no child loop runs
			// for them.
			controlWidth = 80;
			MinValue = -1000f;
			MaxValue = 1000f;
			HideCursor = true;
			Digits = 4;
			sliderSpeed = 0.01f;
			stepSize = 0.01f;
			SetRowColumn(countx, county);
		}

		/// <summary>
		/// Finds the focused child, commits its text, moves focus to the previous child cyclically
		/// and selects all text there; if no child is focused, nothing happens.
		/// </summary>
		private void TextField_OnTabPrevious(object sender, EventArgs e)
		{
			for (int i = 0; i < children.Count; i++)
			{
				if (InteractionContext.Keyboard.IsFocused(children[i].TextField))
				{
					children[i].Validate();
					ValueEditor valueEditor = children.PreviousCyclic(i);
					InteractionContext.Keyboard.Focus(valueEditor.TextField, sendSignal: true);
					valueEditor.TextField.SelectAll();
					break;
				}
			}
		}

		private void TextField_OnTabNext(object sender, EventArgs e)
		{
			for (int i = 0; i < children.Count; i++)
			{
				if (InteractionContext.Keyboard.IsFocused(children[i].TextField))
				{
					children[i].Validate();
					ValueEditor valueEditor = children.NextCyclic(i);
					InteractionContext.Keyboard.Focus(valueEditor.TextField, sendSignal: true);
					valueEditor.TextField.SelectAll();
					break;
				}
			}
		}

		private void Tb_EndEdit(object sender, EventArgs e)
		{
			// UserData must be the int set in CreateControl. Each Tb_ handler stores the child's
			// value, then forwards the event with the child as sender.
			ValueEditor valueEditor = (ValueEditor)sender;
			int index = (int)valueEditor.UserData;
			value[index] = valueEditor.Value;
			if (EndEdit != null)
			{
				EndEdit(sender, e);
			}
		}

		private void Tb_BeginEdit(object sender, EventArgs e)
		{
			ValueEditor valueEditor = (ValueEditor)sender;
			int index = (int)valueEditor.UserData;
			value[index] = valueEditor.Value;
			if (BeginEdit != null)
			{
				BeginEdit(sender, e);
			}
		}

		private void Tb_ValueChanged(object sender, EventArgs e)
		{
			ValueEditor valueEditor = (ValueEditor)sender;
			int index = (int)valueEditor.UserData;
			value[index] = valueEditor.Value;
			if (ValueChanged != null)
			{
				ValueChanged(sender, e);
			}
		}
	}
}
