/*
 * Exercises the UIKit controls and the static interaction context they share. It covers
 * stack-panel layout, button press and key handling, mouse and per-pointer capture,
 * value-expression parsing, list selection, radio groups, text entry, sliders, file dialogs and a
 * swapchain render target. Mouse capture, keyboard focus and pointer captures live in static
 * state, so the constructor and Dispose both clear them, and each test starts and ends with
 * nothing captured or focused. Press builds a left-button press at root coordinates, which many
 * tests pass straight to a control's MouseDown or MouseUp.
 */
using System;
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SeldaVik.UIKit;
using SharpDX;
using Xunit;

namespace SeldaVik.Tests
{
	/// <summary>
	/// The UIKit's interaction context is static, so all its tests share one class and run one after another.
	/// </summary>
	public class UIKitTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so this runs before each one: it installs a
		/// DirectWrite text provider in the static context and drops any capture or focus left
		/// behind.
		/// </summary>
		public UIKitTests()
		{
			InteractionContext.TextProvider = new TextProvider(new SharpDX.DirectWrite.Factory());
			InteractionContext.Mouse.ReleaseCapture();
			InteractionContext.Keyboard.ReleaseFocus(false);
			InteractionContext.Pointer.ReleaseAllCaptures();
		}

		/// <summary>
		/// Runs after each test, even a failing one, so a button still holding the mouse cannot
		/// leak into the next test.
		/// </summary>
		public void Dispose()
		{
			InteractionContext.Mouse.ReleaseCapture();
			InteractionContext.Keyboard.ReleaseFocus(false);
			InteractionContext.Pointer.ReleaseAllCaptures();
		}

		private static MouseStateEventArgs Press(float x, float y)
		{
			return MouseStateEventArgs.FromRoot(x, y, MouseButton.Left, 1);
		}

		[Fact]
		public void StackPanelPlacesChildrenOneAfterAnotherAndFitsItsBounds()
		{
			// The children are placed relative to the panel while the panel keeps its own position
			// (5,7). Horizontally, a sits at x 0, b at 10 + 5 spacing = 15, and the panel is
			// 10+5+20 = 35 wide and max(30,15) = 30 high.
			var panel = new StackPanel(new Vector2(5, 7));
			panel.Spacing = 5;
			var a = new Empty(10, 30);
			var b = new Empty(20, 15);
			panel.AddChildren(a, b);

			Assert.Equal(new RectangleF(0, 0, 10, 30), a.Bounds);
			Assert.Equal(new RectangleF(15, 0, 20, 15), b.Bounds);
			Assert.Equal(new RectangleF(5, 7, 35, 30), panel.Bounds);

			// Changing the orientation re-lays out at once. Vertically, b moves to y 30+5 = 35,
			// and the panel becomes max(10,20) = 20 wide and 30+5+15 = 50 high.
			panel.Orientation = Orientation.Vertical;

			Assert.Equal(new RectangleF(0, 0, 10, 30), a.Bounds);
			Assert.Equal(new RectangleF(0, 35, 20, 15), b.Bounds);
			Assert.Equal(new RectangleF(5, 7, 20, 50), panel.Bounds);
		}

		[Fact]
		public void StackPanelWaitsWithTheLayoutWhileSuspended()
		{
			var panel = new StackPanel();
			var a = new Empty(10, 10);
			var b = new Empty(new RectangleF(50, 50, 10, 10));
			panel.AddChild(a);
			// While suspended, an added child keeps the bounds it was built with and the panel
			// keeps its old width. Only ResumeLayout places b after a at x 10, with the default
			// spacing adding nothing.
			panel.SuspendLayout();
			panel.AddChild(b);

			Assert.Equal(new RectangleF(50, 50, 10, 10), b.Bounds);
			Assert.Equal(10, panel.Bounds.Width);

			panel.ResumeLayout();

			Assert.Equal(new RectangleF(10, 0, 10, 10), b.Bounds);
			Assert.Equal(20, panel.Bounds.Width);

			// Removing a re-lays out immediately, so b moves back to x 0 and the panel shrinks to
			// b's width.
			panel.RemoveChild(a);

			Assert.Equal(new RectangleF(0, 0, 10, 10), b.Bounds);
			Assert.Equal(10, panel.Bounds.Width);
		}

		[Fact]
		public void ContainerPassesAPressOnlyToTheChildrenHitInTheirOwnCoordinates()
		{
			var container = new ControlContainer(new RectangleF(0, 0, 100, 100));
			var hit = new PressButton("hit", new RectangleF(10, 10, 20, 20), false);
			var missed = new PressButton("missed", new RectangleF(50, 50, 20, 20), false);
			container.AddChild(hit);
			container.AddChild(missed);
			Vector2? seen = null;
			// The handler reads the capture position during the click. The expected (10,10) is the
			// root-space origin of the hit button, so the capture must already be taken when
			// Clicked fires.
			hit.Clicked += (s, e) => seen = InteractionContext.Mouse.CapturedElementRootPosition;
			hit.CaptureOnClick = true;

			// The point (15,12) falls inside hit (10..30 on both axes) and outside missed
			// (50..70). The point (40,40) below falls in neither, so FindFirstMouseHit returns
			// null.
			container.MouseDown(Press(15, 12));

			Assert.True(hit.IsPressed);
			Assert.False(missed.IsPressed);
			Assert.Same(hit, container.FindFirstMouseHit(Press(15, 12)));
			Assert.Null(container.FindFirstMouseHit(Press(40, 40)));
			Assert.Equal(new Vector2(10, 10), seen);
		}

		[Fact]
		public void ButtonAnswersAPressAndItsRelease()
		{
			var button = new PressButton("b", new RectangleF(0, 0, 20, 20), false);
			var changes = 0;
			var clicks = 0;
			button.ValueChanged += (s, e) => changes++;
			button.Clicked += (s, e) => clicks++;

			// A press raises both ValueChanged and Clicked once. The release then raises
			// ValueChanged again and hands keyboard focus to the button.
			button.MouseDown(Press(5, 5));

			Assert.True(button.IsPressed);
			Assert.Equal(1, changes);
			Assert.Equal(1, clicks);

			button.MouseUp(Press(5, 5));

			Assert.False(button.IsPressed);
			Assert.Equal(2, changes);
			Assert.True(InteractionContext.Keyboard.IsFocused(button));

			// A release with no press before it must change nothing, so the change count stays at
			// 2.
			button.MouseUp(Press(5, 5));

			Assert.Equal(2, changes);
		}

		[Fact]
		public void DisabledOrHiddenButtonIgnoresThePressAndItsCommandKey()
		{
			var button = new PressButton("b", new RectangleF(0, 0, 20, 20), false);
			var clicks = 0;
			button.Clicked += (s, e) => clicks++;

			// Both a disabled and an invisible button must ignore the mouse press and the Return
			// key.
			button.Enabled = false;
			button.MouseDown(Press(5, 5));
			button.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));
			button.Enabled = true;
			button.IsVisible = false;
			button.MouseDown(Press(5, 5));
			button.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));

			Assert.Equal(0, clicks);
			Assert.False(button.IsPressed);

			button.IsVisible = true;
			// Once enabled and visible, Return clicks the button, so Return serves as the command
			// key here. Clearing CommandKey then stops the key from clicking.
			button.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));
			Assert.Equal(1, clicks);

			button.CommandKey = null;
			button.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void ButtonThatCapturesOnClickHoldsTheMouseUntilItsRelease()
		{
			var button = new PressButton("b", new RectangleF(0, 0, 20, 20), false);
			var other = new PressButton("o", new RectangleF(0, 0, 20, 20), false);
			button.CaptureOnClick = true;

			button.MouseDown(Press(5, 5));

			Assert.True(InteractionContext.Mouse.IsCaptured(button));
			// While the button holds the capture, another element's request fails. The holder
			// asking again succeeds, so acquiring is idempotent for the current owner.
			Assert.False(InteractionContext.Mouse.AcquireCapture(other));
			Assert.True(InteractionContext.Mouse.AcquireCapture(button));

			button.MouseUp(Press(5, 5));

			Assert.Null(InteractionContext.Mouse.CapturedElement);
			Assert.True(InteractionContext.Mouse.AcquireCapture(other));
		}

		[Fact]
		public void PointerCaptureIsHeldPerPointerAndReleasedOnlyByItsHolder()
		{
			var first = new Empty(10, 10);
			var second = new Empty(10, 10);
			IDisposable releaseFirst;
			IDisposable releaseSecond;

			// Captures are kept per pointer id. Pointer 1 is taken by first, so second's request
			// for it fails, but the call still hands back a release handle.
			Assert.True(InteractionContext.Pointer.AcquireCapture(1, first, new PointerStateEventArgs(1, true, new Vector2(3, 4)), out releaseFirst));
			Assert.False(InteractionContext.Pointer.AcquireCapture(1, second, null, out releaseSecond));
			Assert.True(InteractionContext.Pointer.AcquireCapture(2, second, null));
			Assert.Throws<ArgumentNullException>(() => InteractionContext.Pointer.AcquireCapture(3, null, null));

			// Disposing the handle from the failed request must leave first's capture on pointer 1
			// in place.
			releaseSecond.Dispose();
			Assert.Same(first, InteractionContext.Pointer.CapturedElement(1));

			releaseFirst.Dispose();
			Assert.Null(InteractionContext.Pointer.CapturedElement(1));
			Assert.Same(second, InteractionContext.Pointer.CapturedElement(2));

			// Pointer 1 now belongs to second. Disposing first's old handle a second time must not
			// release it, so a handle only undoes its own holder's capture.
			InteractionContext.Pointer.AcquireCapture(1, second, null);
			releaseFirst.Dispose();
			Assert.Same(second, InteractionContext.Pointer.CapturedElement(1));
		}

		[Fact]
		public void ValueExpressionEvaluatesWithMathImported()
		{
			float value;

			// Sqrt and PI resolve without a prefix and ^ is a power. The result is 4·π ≈ 12.566
			// plus 8, about 20.566, compared to 4 decimal places.
			Assert.True(ValueExpressionBuilder.TryGetValue("Sqrt(16) * PI + 2^3", out value));
			Assert.Equal(4 * (float)Math.PI + 8, value, 4);
		}

		/// <summary>
		/// The cases cover an incomplete expression, an unknown function and a non-numeric result.
		/// Each must return false and reset the out value to 0, although it starts at 5.
		/// </summary>
		[Theory]
		[InlineData("2 +")]
		[InlineData("Nothing(1)")]
		[InlineData("\"text\"")]
		public void ValueExpressionThatFailsGivesFalseAndZero(string text)
		{
			float value = 5;

			Assert.False(ValueExpressionBuilder.TryGetValue(text, out value));
			Assert.Equal(0, value);
		}

		[Fact]
		public void ValueExpressionBeyondFloatRangeBecomesInfinity()
		{
			float value;

			// 10^300·10 = 1e301 fits a double but exceeds float's maximum of about 3.4e38. The
			// conversion yields positive infinity, and the call still reports success.
			Assert.True(ValueExpressionBuilder.TryGetValue("10.0^300 * 10", out value));
			Assert.True(float.IsPositiveInfinity(value));
		}

		[Fact]
		public void ListClickRaisesSelectionChangedOnlyWhenTheItemChanges()
		{
			var dropDown = new DropDown("", Vector2.Zero, 2);
			var overlay = new ResultViewOverlay<string>(2);
			dropDown.Data = new[] { "a", "b", "c" };
			overlay.Data = new[] { "a", "b", "c" };
			var dropDownChanges = 0;
			var overlayChanges = 0;
			dropDown.SelectionChanged += (s, e) => dropDownChanges++;
			overlay.SelectionChanged += (s, e) => overlayChanges++;

			// The first press on the drop-down and the second at y 25 must produce exactly one
			// change, to index 1. The overlay also selects index 1 from a single press at y 25.
			dropDown.MouseDown(Press(5, 5));
			dropDown.MouseDown(Press(5, 25));
			overlay.MouseDown(Press(5, 25));

			Assert.Equal(1, dropDown.SelectedIndex);
			Assert.Equal(1, dropDownChanges);
			Assert.Equal(1, overlayChanges);

			// Re-selecting the item already chosen must not raise SelectionChanged. After the
			// wheel or Scroll(1) moves each list by one row, the top row is item 1, which is
			// already selected.
			dropDown.MouseDown(Press(5, 5));
			dropDown.MouseWheel(new MouseWheelStateEventArgs(Vector2.Zero, -1));
			dropDown.MouseDown(Press(5, 5));
			overlay.Scroll(1);
			overlay.MouseDown(Press(5, 5));

			Assert.Equal(1, dropDown.SelectedIndex);
			Assert.Equal(1, dropDownChanges);
			Assert.Equal(1, overlayChanges);
		}

		[Fact]
		public void KeyedTextChoiceReopenedOnAShorterValueTakesTyping()
		{
			var choice = new KeyedTextChoice("", Vector2.Zero, "");
			choice.ChoicesSelector = () => new[] { Tuple.Create("a", "Alpha"), Tuple.Create("b", "B") };
			// The choice first opens with the longer text "Alpha", then its key switches to "b"
			// with the shorter text "B". After ShowAll, Backspace, typing 'a' and Return, the key
			// must be "a".
			choice.SelectedKey = "a";
			choice.MouseDown(Press(5, 5));
			choice.PreviewKeyDown(new KeyStateEventArgs(InputKey.Escape, ModifierKeys.None));
			choice.SelectedKey = "b";

			choice.ShowAll();
			choice.KeyDown(new KeyStateEventArgs(InputKey.Back, ModifierKeys.None));
			choice.KeyPress(new KeyPressStateEventArgs('a'));
			choice.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));

			Assert.Equal("a", choice.SelectedKey);
		}

		[Fact]
		public void RadioButtonKeepsItsSelectionShownWhenTheCountChanges()
		{
			var radio = new RadioButton("", 0, 0, 3);
			var changes = 0;
			radio.SelectedIndex = 2;
			radio.ValueChanged += (s, e) => changes++;

			// Growing the count from 3 to 4 keeps index 2 and its checked child. Shrinking to 2
			// puts index 2 out of range, so the selection falls back to 0, which is the only
			// ValueChanged raised.
			radio.ElementCount = 4;

			Assert.Equal(2, radio.SelectedIndex);
			Assert.True(radio.Children[2].Value);
			Assert.False(radio.Children[0].Value);

			radio.ElementCount = 2;

			Assert.Equal(0, radio.SelectedIndex);
			Assert.True(radio.Children[0].Value);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void RadioButtonGridRecordsAClickBeforeAnyElementCountIsSet()
		{
			var grid = new RadioButtonGrid("", 0, 0, 3);

			Assert.Equal(0, grid.SelectedIndex(0));

			// A press at x 45 must record index 2 even though no element count was ever set, and
			// it leaves child 0 unchecked.
			grid.MouseDown(Press(45, 5));

			Assert.Equal(2, grid.SelectedIndex(0));
			Assert.False(grid.Children[0].Value);
		}

		[Fact]
		public void TextBoxEscapeAfterReturnKeepsTheCommittedText()
		{
			var box = new TextBox("", 0, 0, "a", eTextMask.Any);
			box.KeepFocusOnEnter = true;
			box.Focus();

			// Typing 'b' in front of the initial "a" gives "ba". Return commits it and keeps the
			// focus, so the later Escape reverts only 'c' and goes back to "ba", not to "a".
			box.KeyPress(new KeyPressStateEventArgs('b'));
			box.KeyDown(new KeyStateEventArgs(InputKey.Return, ModifierKeys.None));
			box.KeyPress(new KeyPressStateEventArgs('c'));
			box.KeyDown(new KeyStateEventArgs(InputKey.Escape, ModifierKeys.None));

			Assert.Equal("ba", box.Text);
		}

		[Fact]
		public void EmptiedStackPanelHasZeroSizeInBothOrientations()
		{
			// Once the last child is removed, the panel keeps its position and has zero width and
			// height in both orientations.
			var panel = new StackPanel(new Vector2(5, 7));
			var a = new Empty(10, 30);
			panel.AddChild(a);
			panel.RemoveChild(a);

			Assert.Equal(new RectangleF(5, 7, 0, 0), panel.Bounds);

			panel.Orientation = Orientation.Vertical;

			Assert.Equal(new RectangleF(5, 7, 0, 0), panel.Bounds);
		}

		[Fact]
		public void DirectModeSliderRisesAsThePointerMovesRight()
		{
			// Widening the range's minimum to -1 and enabling direct mode, a drag from x 10 to x
			// 85 must read 0.5.
			var slider = new SliderBase("s", new RectangleF(0, 0, 100, 20), 0);
			slider.Range.MinValue = -1;
			slider.DirectMode = true;

			slider.MouseDown(Press(10, 5));
			slider.MouseMove(Press(85, 5));

			Assert.Equal(0.5f, slider.Value, 4);
		}

		[Fact]
		public void EnumEditorStepsWithItsArrowsWhenCreated()
		{
			var editor = new EnumEditor<DayOfWeek>(DayOfWeek.Monday);

			// Children[2] acts as the forward arrow and must step Monday to Tuesday without any
			// prior setup.
			editor.Children[2].MouseDown(Press(0, 0));

			Assert.Equal(DayOfWeek.Tuesday, editor.Value);
		}

		[Fact]
		public void ExpanderCollapsedInCodeOrByItsToggleStaysSo()
		{
			var content = new Empty(10, 10);
			var expander = new Expander(Vector2.Zero, content);

			// Collapsing in code must uncheck the toggle and take the content out of Children.
			// Pressing the toggle expands it and puts the content back.
			expander.IsCollapsed = true;

			Assert.False(expander.Toggle.Value);
			Assert.DoesNotContain(content, expander.Children);

			expander.Toggle.MouseDown(Press(5, 5));

			Assert.False(expander.IsCollapsed);
			Assert.Contains(content, expander.Children);
		}

		[Fact]
		public void FileSelectDialogTakesAFileRelativeToTheProjectAndStepsToItsSibling()
		{
			// A unique temp folder holds sub/a.txt and sub/b.txt. The finally block deletes it
			// recursively whether or not the asserts pass.
			var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "sub")).FullName;
			System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "a.txt"), "");
			System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "b.txt"), "");
			try
			{
				// The project path ends with a separator. With SetRelative on, the label must show
				// just the file name.
				var dialog = new FileSelectDialog { SetRelative = true, ProjectPath = root + System.IO.Path.DirectorySeparatorChar };
				dialog.Path = System.IO.Path.Combine(dir, "a.txt");

				Assert.Equal("a.txt", dialog.Label.Text);

				dialog.Next();

				Assert.Equal(System.IO.Path.Combine(dir, "b.txt"), dialog.Path);
				Assert.Equal("b.txt", dialog.Label.Text);
			}
			finally
			{
				System.IO.Directory.Delete(root, true);
			}
		}

		[Fact]
		public void SaveFileBangTakesAFileThatDoesNotExistYet()
		{
			// The file at this path is never created, and the save variant must still accept the
			// path unchanged.
			var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			var bang = new FileSelectDialogSaveBang();

			bang.Path = path;

			Assert.Equal(path, bang.Path);
		}

		[Fact]
		public void SliderValueLabelKeepsTheMaxWidthSetBeforeTheValueChanged()
		{
			var slider = new Slider("s", 0, 0, 0.5f);
			// The MaxWidth set here must survive the later value change and carry over to the
			// value label's cached text.
			slider.MaxWidth = 50;

			slider.Value = 0.25f;

			Assert.Equal(50, slider.CachedText.MaxWidth);
		}

		[Fact]
		public void NumericUpDownStartsAtItsDefaultWithinItsRange()
		{
			// A default of 20 starts at 10, so the value is clamped to the control's range.
			Assert.Equal(5, new NumericUpDown("", Vector2.Zero, 5).Value);
			Assert.Equal(10, new NumericUpDown("", Vector2.Zero, 20).Value);
		}

		[Fact]
		public void RGBASliderStartsAtItsDefaultColor()
		{
			var color = new Color4(0.25f, 0.5f, 0.75f, 1f);

			Assert.Equal(color, new RGBASlider(color).Color);
		}

		[Fact]
		public void SwapchainBitmapCoversTheClientAreaAndResizeAfterDisposeIsIgnored()
		{
			// This test needs a hardware Direct3D device created with BGRA support for Direct2D
			// interop. The using blocks dispose the objects in reverse order.
			using (var device = new SharpDX.Direct3D11.Device(SharpDX.Direct3D.DriverType.Hardware, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport))
			using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
			using (var d2d = new SeldaVik.Graphics.Direct2D.Direct2DRenderContext(dxgiDevice))
			using (var factory = new SharpDX.DXGI.Factory1())
			using (var control = new System.Windows.Forms.Control { ClientSize = new System.Drawing.Size(64, 32) })
			{
				var target = new SwapchainRenderTarget(factory, device, control, d2d.DeviceContext, false);
				// The surface bitmap must match the control's 64×32 client area.
				Assert.Equal(new Size2F(64, 32), target.SurfaceBitmap.Size);
				target.Dispose();
				Exception thrown = null;
				// The handler is attached only around the resize, so any exception raised while a
				// disposed target handles the size change is caught and recorded.
				System.Threading.ThreadExceptionEventHandler onThrown = (s, e) => thrown = e.Exception;
				System.Windows.Forms.Application.ThreadException += onThrown;
				control.ClientSize = new System.Drawing.Size(80, 40);
				System.Windows.Forms.Application.ThreadException -= onThrown;
				Assert.Null(thrown);
			}
		}
	}
}
