/*
 * Tracks one mouse drag. It takes mouse capture on creation, reports each move to a progress
 * callback, and on release of the chosen button gives up capture and keyboard focus, then calls a
 * completion callback with the final position. It uses the left button unless WithRightButton is
 * called. AttachDoubleClick and WithRightButton return the same instance, so they can be chained
 * after the constructor.
 */
using System;
using SeldaVik.Core.Input;
using SharpDX;

namespace SeldaVik.UIKit {

    [System.Runtime.InteropServices.ComVisible(false)]
    public class MouseDragControl : SingleControlBase {

        /// <summary>
        /// Position passed to the constructor. It is kept as is and never updated.
        /// </summary>
        public Vector2 InitialPosition {
            get;
            private set;
        }

        /// <summary>
        /// Last pointer position seen by MouseMove or MouseUp.
        /// </summary>
        public Vector2 Position {
            get;
            private set;
        }

        private class MouseDragControlOptions {
            public Action<SharpDX.Vector2> progressAction;
            public Action<SharpDX.Vector2> completeAction;
            public Action doubleClickHandler;
            public IElementRenderView renderView;
            public bool referRightButton;
        }

        private MouseDragControlOptions options = new MouseDragControlOptions();

        public MouseDragControl(
            SharpDX.Vector2 initial,
            Action<SharpDX.Vector2> progressAction,
            Action<SharpDX.Vector2> completeAction,
            IElementRenderView renderView) {

            this.InitialPosition = initial;
            this.options.completeAction = completeAction;
            this.options.progressAction = progressAction;
            this.options.renderView = renderView;
            // Capture is taken at once, so every later mouse move comes here until the release in
            // MouseUp.
            InteractionContext.Mouse.AcquireCapture(this);
        }
        public MouseDragControl(SharpDX.Vector2 initial, Action<SharpDX.Vector2> progressAction, Action<SharpDX.Vector2> completeAction)
            : this(initial, progressAction, completeAction, null) {
        }
        public override void MouseMove(MouseStateEventArgs args) {
            Position = args.Position;
            if (options.progressAction != null) {
                options.progressAction(Position);
            }
        }

        public override void MouseUp(MouseStateEventArgs args) {
            Position = args.Position;
              
            // Because && binds tighter than ||, this reads as a left release in left-button mode
            // or a right release in right-button mode. A release of the other button keeps the
            // capture.
            if (args.LeftButton && !options.referRightButton || args.RightButton && options.referRightButton) {
                InteractionContext.Mouse.ReleaseCapture();
                // Capture and focus are released before completeAction runs.
                InteractionContext.Keyboard.ReleaseFocus(true);
                if (options.completeAction != null) {
                    options.completeAction(Position);
                }
            }
        }

        public override void MouseClick(MouseStateEventArgs args) {
            if (options.doubleClickHandler != null && args.ClickCount == 2) {
                options.doubleClickHandler();
            }
        }

        public MouseDragControl AttachDoubleClick(Action doubleClickAction) {
            options.doubleClickHandler = doubleClickAction;
            return this;
        }

        public MouseDragControl WithRightButton() {
            options.referRightButton = true;
            return this;
        }
    }
}
