/*
 * Routes raw pointer, mouse, wheel and keyboard input to one receiver per event, picked in order
 * of priority. The first choice is the element holding capture or keyboard focus in
 * InteractionContext, then the single attached overlay, then the default listener given to the
 * constructor. Pointer events skip the overlay and go straight from a captured element to the
 * default pointer listener. On move and up events sent to a captured element, the position first
 * passes through CustomTransformFunc and is then shifted into that element's local space.
 * Detaching the overlay, whether directly, through RemoveFocus or because the overlay hides
 * itself, raises OnHideOverlay.
 */
using System;
using SharpDX;
using SeldaVik.Core.Input;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Represents a root control that serves as a window for controls.
    /// It relays all input events to respective UI Elements.
    /// </summary>
    public class RootControl
    {
        /// <summary>
        /// Starts as the identity so the move and up handlers can call CustomTransformFunc()
        /// without a null check; the property setter keeps it non-null from then on.
        /// </summary>
        private Func<Matrix3x2> customTransformFunc = () => Matrix3x2.Identity;
        private ICustomOverlay customOverlay;
        private readonly IMouseListener defaultMouseListener;
        private readonly IMouseWheelListener defaultMouseWheelListener;
        private readonly IKeyboardListener defaultKeyboardListener;

        private readonly IPointerListener defaultPointerListener;

        /// <summary>
        /// Holds the position of the primary pointer while it is down: set by a primary
        /// PointerDown, cleared to null by a primary PointerUp, and null when no primary pointer is
        /// pressed.
        /// </summary>
        public Vector2? PrimaryPointerPosition;

        public void PointerDown(PointerStateEventArgs args)
        {
            if (args.IsPrimary)
            {
                PrimaryPointerPosition = args.Position;
            }

            // Capture is looked up per pointer id, so each pointer can be captured by a different
            // element while uncaptured pointers fall through to the default listener.
            if (InteractionContext.Pointer.CapturedElement(args.Id) != null)
            {
                InteractionContext.Pointer.CapturedElement(args.Id).PointerDown(args);
            }
            else
            {
                defaultPointerListener.PointerDown(args);
            }
        }

        public void PointerMove(PointerStateEventArgs args)
        {
            if (InteractionContext.Pointer.CapturedElement(args.Id) != null)
            {
                // The position is transformed, then offset by the captured element's root
                // position. With an identity transform, a pointer at (120, 80) and an element
                // rooted at (100, 50), the element receives (20, 30).
                var transformed = Matrix3x2.TransformPoint(CustomTransformFunc(), args.Position);
                args = args.FromPosition(transformed);

                var topleft = InteractionContext.Pointer.CapturedElementRootPosition(args.Id);
                InteractionContext.Pointer.CapturedElement(args.Id).PointerMove(args.Translate(-topleft));
            }
            else
            {
                defaultPointerListener.PointerMove(args);
            }
        }

        public void PointerUp(PointerStateEventArgs args)
        {
            if (args.IsPrimary)
            {
                PrimaryPointerPosition = null;
            }

            // Capture is checked before the event is forwarded, so the captured element still
            // receives the release for its own pointer id.
            if (InteractionContext.Pointer.CapturedElement(args.Id) != null)
            {
                var transformed = Matrix3x2.TransformPoint(CustomTransformFunc(), args.Position);
                args = args.FromPosition(transformed);

                var topleft = InteractionContext.Pointer.CapturedElementRootPosition(args.Id);
                InteractionContext.Pointer.CapturedElement(args.Id).PointerUp(args.Translate(-topleft));
            }
            else
            {
                defaultPointerListener.PointerUp(args);
            }
        }

        /// <summary>
        /// Supplies the matrix applied to positions routed to a captured pointer or mouse element;
        /// it is called anew on each such event, so it may return a changing transform.
        /// </summary>
        public Func<Matrix3x2> CustomTransformFunc
        {
            get { return customTransformFunc; }
            set
            {
                if (value == null)
                {
                    // Rejecting null keeps every CustomTransformFunc() call in the event handlers
                    // safe from a null delegate.
                    throw new ArgumentNullException("CustomTransformFunc");
                }

                customTransformFunc = value;
            }
        }

        /// <summary>
        /// All four listeners are required, because each is the last fallback for its kind of input
        /// and is called without a null check.
        /// </summary>
        public RootControl(IMouseListener defaultMouseListener, IMouseWheelListener defaultMouseWheelListener,
            IKeyboardListener defaultKeyboardListener, IPointerListener defaultPointerListener)
        {
            if (defaultMouseListener == null)
            {
                throw new ArgumentNullException("defaultMouseListener");
            }

            if (defaultKeyboardListener == null)
            {
                throw new ArgumentNullException("defaultKeyboardListener");
            }


            if (defaultMouseWheelListener == null)
            {
                throw new ArgumentNullException("defaultMouseWheelListener");
            }

            if (defaultPointerListener == null)
            {
                throw new ArgumentNullException("defaultPointerListener");
            }

            this.defaultMouseListener = defaultMouseListener;
            this.defaultKeyboardListener = defaultKeyboardListener;
            this.defaultMouseWheelListener = defaultMouseWheelListener;
            this.defaultPointerListener = defaultPointerListener;
        }

        public event EventHandler OnHideOverlay;

        /// <summary>
        /// Only one overlay can be attached at a time: a second call returns false and leaves the
        /// first in place. Passing null returns true and leaves no overlay.
        /// </summary>
        public bool AttachOverlay(ICustomOverlay customOverlay)
        {
            if (this.customOverlay != null)
            {
                return false;
            }

            this.customOverlay = customOverlay;
            if (this.customOverlay != null)
            {
                // Subscribing to OnHide lets an overlay that hides itself trigger DetachOverlay,
                // which frees the slot and raises OnHideOverlay.
                this.customOverlay.OnHide += OnOverlayHidden;
            }

            return true;
        }

        public ICustomOverlay Overlay
        {
            get { return customOverlay; }
        }

        public bool HasOverlay
        {
            get { return customOverlay != null; }
        }

        private void OnOverlayHidden(object sender, EventArgs e)
        {
            DetachOverlay();
        }

        private void RaiseHideOverlay()
        {
            if (OnHideOverlay != null)
            {
                OnHideOverlay(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unsubscribes before clearing the field so a detached overlay no longer calls back into
        /// this root. OnHideOverlay is raised even when no overlay was attached.
        /// </summary>
        public void DetachOverlay()
        {
            if (customOverlay != null)
            {
                customOverlay.OnHide -= OnOverlayHidden;
            }

            customOverlay = null;
            RaiseHideOverlay();
        }

        /// <summary>
        /// With the mouse captured, down events keep their original coordinates, whereas move and
        /// up events are transformed and made local.
        /// </summary>
        public void MouseDown(MouseStateEventArgs args)
        {
            if (InteractionContext.Mouse.CapturedElement != null)
            {
                InteractionContext.Mouse.CapturedElement.MouseDown(args);
            }
            else
            if (customOverlay != null)
            {
                customOverlay.MouseDown(args);
            }
            else
            {
                defaultMouseListener.MouseDown(args);
            }
        }

        public void MouseMove(MouseStateEventArgs args)
        {
            if (InteractionContext.Mouse.CapturedElement != null)
            {
                var transformed = Matrix3x2.TransformPoint(CustomTransformFunc(), args.Position);
                args = args.FromPosition(transformed);

                var topleft = InteractionContext.Mouse.CapturedElementRootPosition;
                InteractionContext.Mouse.CapturedElement.MouseMove(args.Translate(-topleft));
            }
            else
            if (customOverlay != null)
            {
                customOverlay.MouseMove(args);
            }
            else
            {
                defaultMouseListener.MouseMove(args);
            }
        }

        public void MouseUp(MouseStateEventArgs args)
        {
            if (InteractionContext.Mouse.CapturedElement != null)
            {
                var transformed = Matrix3x2.TransformPoint(CustomTransformFunc(), args.Position);
                args = args.FromPosition(transformed);

                var topleft = InteractionContext.Mouse.CapturedElementRootPosition;
                InteractionContext.Mouse.CapturedElement.MouseUp(args.Translate(-topleft));
            }
            else
            if (customOverlay != null)
            {
                customOverlay.MouseUp(args);
            }
            else
            {
                defaultMouseListener.MouseUp(args);
            }
        }

        /// <summary>
        /// The wheel is routed by keyboard focus rather than mouse capture, so a focused element
        /// receives the wheel even when the pointer is elsewhere.
        /// </summary>
        public void MouseWheel(MouseWheelStateEventArgs args)
        {
            if (InteractionContext.Keyboard.FocusedElement != null)
            {
                InteractionContext.Keyboard.FocusedElement.MouseWheel(args);
            }
            else
            if (customOverlay != null)
            {
                customOverlay.MouseWheel(args);
            }
            else
            {
                defaultMouseWheelListener.MouseWheel(args);
            }
        }

        /// <summary>
        /// When an element holds capture or an overlay is attached, only clicks with ClickCount
        /// equal to 2 are forwarded and all others are dropped; the default listener receives every
        /// click.
        /// </summary>
        public void MouseClick(MouseStateEventArgs args)
        {
            if (InteractionContext.Mouse.CapturedElement != null)
            {
                if (args.ClickCount == 2)
                {
                    InteractionContext.Mouse.CapturedElement.MouseClick(args);
                }
            }
            else
            if (customOverlay != null)
            {
                if (args.ClickCount == 2)
                {
                    customOverlay.MouseClick(args);
                }
            }
            else
            {
                defaultMouseListener.MouseClick(args);
            }
        }

        /// <summary>
        /// Clears keyboard focus, mouse capture and the overlay together, so later input of every
        /// kind falls through to the default listeners. Because it calls DetachOverlay, it also
        /// raises OnHideOverlay.
        /// </summary>
        public void RemoveFocus()
        {
            InteractionContext.Keyboard.ReleaseFocus(true);
            InteractionContext.Mouse.ReleaseCapture();

            DetachOverlay();
        }

        //keyboard events
        public void PreviewKeyDown(KeyStateEventArgs keyState)
        {
            // Keyboard events follow the focused element first, then the overlay, then the default
            // keyboard listener, the same order used for the wheel.
            if (InteractionContext.Keyboard.FocusedElement != null)
            {
                InteractionContext.Keyboard.FocusedElement.PreviewKeyDown(keyState);
            }
            else
            if (customOverlay != null)
            {
                customOverlay.PreviewKeyDown(keyState);
            }
            else
            {
                defaultKeyboardListener.PreviewKeyDown(keyState);
            }
        }

        public void KeyDown(KeyStateEventArgs keyState)
        {
            if (InteractionContext.Keyboard.FocusedElement != null)
            {
                InteractionContext.Keyboard.FocusedElement.KeyDown(keyState);
            }
            else
            if (customOverlay != null)
            {
                customOverlay.KeyDown(keyState);
            }
            else
            {
                defaultKeyboardListener.KeyDown(keyState);
            }
        }

        public void KeyUp(KeyStateEventArgs keyState)
        {
            if (InteractionContext.Keyboard.FocusedElement != null)
            {
                InteractionContext.Keyboard.FocusedElement.KeyUp(keyState);
            }
            else
            if (customOverlay != null)
            {
                customOverlay.KeyUp(keyState);
            }
            else
            {
                defaultKeyboardListener.KeyUp(keyState);
            }
        }

	    /// <summary>
	    /// Character input follows the same focus, then overlay, then default order as the key down
	    /// and key up events.
	    /// </summary>
	    public void KeyPress(KeyPressStateEventArgs args) {
		    if (InteractionContext.Keyboard.FocusedElement != null) {
			    InteractionContext.Keyboard.FocusedElement.KeyPress(args);
		    } else if (customOverlay != null) {
			    customOverlay.KeyPress(args);
		    } else {
			    defaultKeyboardListener.KeyPress(args);
		    }
	    }
	}
}
