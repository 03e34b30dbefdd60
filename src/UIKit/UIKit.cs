/*
 * Declares one event handler type per UI control. Each handler takes the sender and a
 * ControlEventArgs typed to that control, so a subscriber gets the raising control with its type
 * known and needs no cast. The first parameter is called sender in some handlers and source in
 * others, and the second is called args, radio or button; callers only depend on the order of the
 * parameters, not on these names.
 */
namespace SeldaVik.UIKit
{
    public delegate void ColorSliderEventHandler(object source, ControlEventArgs<RGBASlider> args);
    public delegate void Vector4SliderEventHandler(object source, ControlEventArgs<Vector4Slider> args);
    public delegate void Vector2SliderEventHandler(object source, ControlEventArgs<Vector2Slider> args);
    public delegate void Vector3SliderEventHandler(object source, ControlEventArgs<Vector3Slider> args);
    public delegate void RadioGridButtonEventHandler(object sender, ControlEventArgs<RadioButtonGrid> args);
    public delegate void FlopButtonEventHandler(object source, ControlEventArgs<FlopButton> args);
    public delegate void FileSelectorEventHandler(object source, ControlEventArgs<FileSelector> args);
    public delegate void FolderSelectorEventHandler(object source, ControlEventArgs<FolderSelector> args);
    /// <summary>
    /// The second parameter is named radio here but carries the same
    /// ControlEventArgs&lt;RadioButtonHighlight&gt; shape as the other handlers.
    /// </summary>
    public delegate void RadioHighlightEventHandler(object source, ControlEventArgs<RadioButtonHighlight> radio);
    /// <summary>
    /// The second parameter is named button, although it carries the args of a Slider.
    /// </summary>
    public delegate void SliderEventHandler(object source, ControlEventArgs<Slider> button);
    public delegate void ToggleButtonEventHandler(object source, ControlEventArgs<ToggleButton> args);
    public delegate void BangButtonEventHandler(object source, ControlEventArgs<BangButton> args);
    public delegate void SliderSBEventHandler(object source, ControlEventArgs<SliderSB> args);
    public delegate void SliderXYEventHandler(object source, ControlEventArgs<SliderXY> args);
    public delegate void SliderColorLabelEventHandler(object source, ControlEventArgs<SliderColorLabel> args);
    /// <summary>
    /// Ends in Delegate rather than EventHandler, but has the same sender and typed-args signature.
    /// </summary>
    public delegate void LabelStatusChangedDelegate(object sender, ControlEventArgs<LabelStatus> args);
    public delegate void RectangleValueEditorEventHandler(object source, ControlEventArgs<RectangleValueEditor> args);
    public delegate void RectangleSliderEventHandler(object source, ControlEventArgs<RectangleSlider> args);
    public delegate void KeyedTextChoiceEventHandler(object source, ControlEventArgs<KeyedTextChoice> args);
    public delegate void NumericUpDownEventHandler(object source, ControlEventArgs<NumericUpDown> args);
    public delegate void PressButtonEventHandler(object source, ControlEventArgs<PressButton> args);
}
namespace SeldaVik.UIKit
{
	/// <summary>
	/// The radio button handler is declared apart from the list above but follows the same sender
	/// and typed-args pattern.
	/// </summary>
	public delegate void RadioButtonEventHandler(object sender, ControlEventArgs<RadioButton> args);
}
namespace SeldaVik.UIKit
{
    /// <summary>
    /// Raised with the FontSelector itself in the args, so a handler can read the selection from
    /// the control.
    /// </summary>
    public delegate void FontSelectorEventHandler(object source, ControlEventArgs<FontSelector> args);
}
namespace SeldaVik.UIKit
{
	/// <summary>
	/// Named after the value change it reports rather than ending in EventHandler, but with the
	/// same sender and typed-args signature as the others.
	/// </summary>
	public delegate void TextBoxValueChanged(object sender, ControlEventArgs<TextBox> args);
}
