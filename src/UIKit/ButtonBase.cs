/*
 * A focusable button that turns a mouse press or a matching key press into a click, running the
 * virtual OnClicked hook first and then the Clicked event. Both paths only act while Enabled and
 * IsVisible are set. A press can take mouse capture when CaptureOnClick is set, and MouseUp
 * releases it. MouseUp also moves keyboard focus to the button, which the key path relies on to
 * receive keys.
 */
using System;
using SeldaVik.Core.Input;
using SharpDX;

namespace SeldaVik.UIKit
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ButtonBase : SingleControlBase
    {
        public override bool CanFocus
        {
            get
            {
                return true;
            }
        }
        private RectangleF paddingRect;
        public bool ShowName;
        public bool CaptureOnClick;
        public bool Enabled;
        public bool AutoSize;
        public MouseButton MouseButton;
        public string TooltipText;
        public InputKey? CommandKey;
        public Func<bool> CommmandKeyEnabled;

        public RectangleF PaddingRectangle
        {
            get
            {
                return paddingRect;
            }
            set
            {
                paddingRect = value;
            }
        }

        /// <summary>
        /// Bounds shrunk by each side of the padding, used as insets. For example, Bounds spanning
        /// Left 0 to Right 20 with padding Left 2 and Right 3 gives Left 2 and Right 17.
        /// </summary>
        public RectangleF ActiveArea
        {
            get
            {
                var r = Bounds;
                r.Left   += paddingRect.Left;
                r.Top    += paddingRect.Top;
                r.Bottom -= paddingRect.Bottom;
                r.Right  -= paddingRect.Right;
                return r;
            }
        }

        /// <summary>
        /// Gives a 20 by 20 button whose top-left corner is at origin.
        /// </summary>
        public ButtonBase(string name, Vector2 origin) : this(name, new RectangleF(origin.X, origin.Y, 20f, 20f))
        {
        }

        /// <summary>
        /// Defaults: enabled, visible, left mouse button, Return as the command key, a key gate
        /// that always allows clicks, and no padding.
        /// </summary>
        public ButtonBase(string name, RectangleF bounds)
        {
            this.TooltipText = "";
            this.CommmandKeyEnabled = () => true;
            this.Enabled = true;
            this.IsVisible = true;
            this.Name = name;
            this.Bounds = bounds;
            this.paddingRect = RectangleF.Empty;
            this.MouseButton = MouseButton.Left;
            this.CommandKey = InputKey.Return;
        }

        public event EventHandler Clicked;

        protected virtual void OnClicked()
        {
        }

        protected void RaiseClickEvent()
        {
            // With no subscribers, a click only runs OnClicked.
            if (this.Clicked != null)
            {
                this.Clicked(this, EventArgs.Empty);
            }
        }

        public override void KeyDown(KeyStateEventArgs args)
        {
            // A null CommandKey turns off keyboard clicks. Like MouseDown, this path checks
            // Enabled and IsVisible, and also consults CommmandKeyEnabled.
            if (this.Enabled && this.IsVisible && CommandKey.HasValue && args.Key == CommandKey.Value
                && (CommmandKeyEnabled == null || CommmandKeyEnabled()))
            {
                OnClicked();
                RaiseClickEvent();
            }
        }

        public override void MouseDown(MouseStateEventArgs args)
        {
            if (this.Enabled && this.IsVisible)
            {
                if (this.CaptureOnClick)
                {
                    InteractionContext.Mouse.AcquireCapture(this, args);
                }
                // The subclass hook runs before external handlers, so its state changes are
                // already made when they run.
                OnClicked();
                RaiseClickEvent();
            }
        }

        public override void MouseUp(MouseStateEventArgs args)
        {
            //Use to focus keyboard to this control. Esential for pass keyboard events
            InteractionContext.Keyboard.Focus(this, true);
            
            // Capture is released only if this control holds it and CaptureOnClick is still set.
            if (InteractionContext.Mouse.IsCaptured(this) && this.CaptureOnClick)
            {
                InteractionContext.Mouse.ReleaseCapture();
            }
        }
    }
}
