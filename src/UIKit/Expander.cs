/*
 * Shows a header row, made of a toggle button and a label, above a content element. It shows or
 * hides the content by adding it to or removing it from this vertical panel. The toggle's Value
 * means expanded, the inverse of IsCollapsed. ToggleChanged and the IsCollapsed setter keep the
 * two in step.
 */
namespace SeldaVik.UIKit
{
    using Hud.Base.Layout;
    using SharpDX;
    using System;

    [System.Runtime.InteropServices.ComVisible(false)]public class Expander : StackPanel
    {
        private readonly IUIElement content;
        private ToggleButton toggle;
        private Label label;
        private StackPanel header;
        private bool collapsed;
        public event EventHandler CollapseChanged;

        public string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public eCustomBrush TextBrush
        {
            get { return label.Brush; }
            set { label.Brush = value; }
        }

        public ToggleButton Toggle => toggle;

        public IElementRenderView<ToggleButton> ToggleView
        {
            get { return toggle.View; }
            set { toggle.View = value; }
        }


        public bool IsCollapsed
        {
            get { return collapsed; }
            set
            {
                // The check stops recursion: setting toggle.Value below can raise ToggleChanged,
                // which then sets IsCollapsed to the value it already has.
                if (collapsed != value)
                {
                    collapsed = value;
                    // Collapsing removes the content from the panel and expanding adds it back.
                    // The readonly field keeps the content reference so it can be added again.
                    if (collapsed)
                    {
                        this.RemoveChild(content);
                    }
                    else
                    {
                        this.AddChild(content);
                    }
                    toggle.Value = !collapsed;

                    if (CollapseChanged != null)
                    {
                        CollapseChanged(this, EventArgs.Empty);
                    }
                }
            }
        }


        public Expander(Vector2 origin, IUIElement content, bool isCollapsed = false)
            : base(origin, Orientation.Vertical)
        {
            if (content == null) throw new ArgumentNullException("content");

            // The initial state is written straight to the field, so CollapseChanged is not raised
            // during construction. The toggle starts at the inverse value.
            this.collapsed = isCollapsed;
            this.content = content;
            toggle = new ToggleButton("", RectangleF.Empty, !isCollapsed);
            toggle.Resize(20, 20);
            toggle.ValueChanged += ToggleChanged;
            label = new Label("", RectangleF.Empty);
            label.Resize(120, 20);
            label.DrawBackGround = false;
            label.Alignment = Alignment.MiddleLeft;
            header = new StackPanel(origin, Orientation.Horizontal);
            header.AddChildren(true, toggle, label);

            AddChild(header);
            if (!isCollapsed) this.AddChild(this.content);
        }

        /// <summary>
        /// A set toggle means expanded, so IsCollapsed takes the opposite of its Value.
        /// </summary>
        private void ToggleChanged(object source, ControlEventArgs<ToggleButton> args)
        {
            IsCollapsed = !toggle.Value;
        }
    }
}
