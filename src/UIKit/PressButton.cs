/*
 * A momentary button. A click sets it pressed and raises ValueChanged, and the next mouse-up
 * clears it and raises ValueChanged again. The IsPressed setter raises the event only when the
 * value changes, while Press and Cancel change the state silently. PressButtonView does the
 * drawing.
 */
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using Alignment = SeldaVik.Hud.Base.Layout.Alignment;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit {
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PressButton : ButtonBase {

        public event PressButtonEventHandler ValueChanged;

        public bool IsPressed {
            get {
                return isPressed;
            }
            set {
                if (isPressed != value) {
                    isPressed = value;
                    if (ValueChanged != null) {
                        ValueChanged(this, new ControlEventArgs<PressButton>(this));
                    }
                }
            }
        }

        bool isPressed;

        private IElementRenderView<PressButton> view;

        /// <summary>
        /// Sets the state without raising ValueChanged.
        /// </summary>
        public void Cancel() {
            isPressed = false;
        }
        public void Press() {
            isPressed = true;
        }
        /// <summary>
        /// Default size is 20 by 20 pixels.
        /// </summary>
        public PressButton()
            : this("", new RectangleF(0f, 0f, 20f, 20f), false) {
        }

        public PressButton(string name, float x, float y, bool defaultvalue)
            : this(name, new RectangleF(x, y, 20f, 20f), defaultvalue) {
        }

        public PressButton(string name, RectangleF bounds, bool defaultvalue)
            : base(name, bounds) {
            this.Enabled = true;
            this.IsVisible = true;
            this.Name = name;
            this.Bounds = bounds;
            this.view = new PressButtonView(this);
        }

        /// <summary>
        /// Raises ValueChanged even if the button was already pressed.
        /// </summary>
        protected override void OnClicked() {
            base.OnClicked();
            isPressed = true;
            if (ValueChanged != null) {
                ValueChanged(this, new ControlEventArgs<PressButton>(this));
            }
        }

        /// <summary>
        /// Raises ValueChanged only if the button was pressed, so a mouse-up with no earlier click
        /// is silent.
        /// </summary>
        public override void MouseUp(MouseStateEventArgs args) {
            base.MouseUp(args);
            if (isPressed) {
                isPressed = false;
                if (ValueChanged != null) {
                    ValueChanged(this, new ControlEventArgs<PressButton>(this));
                }
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer) {
            view.Draw(renderer);
        }
    }
}
