/*
 * Add subscribes to each control's Focus event and Remove unsubscribes, so the focused control
 * follows whichever listed control raised Focus last. Every change goes through SetFocused, which
 * raises FocusedControlChanged.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Input
{
    /// <summary>
    /// The controls of the open output windows, in the order they were added, and the one of them
    /// that last took focus.
    /// </summary>
    public class OutputWindowCollector
    {
        private readonly List<FlareControl> controls = new List<FlareControl>();
        private FlareControl focusedControl;

        public event EventHandler FocusedControlChanged;

        public IReadOnlyList<FlareControl> AllControls { get { return controls; } }

        public FlareControl FocusedControl { get { return focusedControl; } }

        public void Add(FlareControl control)
        {
            controls.Add(control);
            control.Focus += Control_Focus;
            // The first control added becomes focused; a later one becomes focused only if
            // HasFocus is already true.
            if (focusedControl == null || control.HasFocus)
                SetFocused(control);
        }

        public void Remove(FlareControl control)
        {
            control.Focus -= Control_Focus;
            controls.Remove(control);
            // Removing the focused control falls back to the earliest-added control left, or to
            // null when the list is empty.
            if (focusedControl == control)
                SetFocused(controls.Count > 0 ? controls[0] : null);
        }

        private void Control_Focus(object sender, EventArgs e)
        {
            // SetFocused does not compare with the current value, so FocusedControlChanged fires
            // again when the focused control raises Focus again.
            SetFocused((FlareControl)sender);
        }

        private void SetFocused(FlareControl control)
        {
            focusedControl = control;
            FocusedControlChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
