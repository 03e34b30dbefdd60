/*
 * A two-state button whose value lives either in its own field or behind delegates supplied
 * through AttachDelegate. Left clicks and the matching command key flip Value, and each real
 * change raises ValueChanged. Drawing is handed to a replaceable view. The name is drawn from a
 * cached text layout that is rebuilt whenever the button is renamed.
 */
using SeldaVik.Core.Input;
using SeldaVik.Hud.Base.Layout;
using SharpDX;
using SharpDX.DirectWrite;
using System;

namespace SeldaVik.UIKit
{
    /// <summary>
    /// Allow the user to choose one or zero value
    /// </summary>
    /// <see cref="T:SeldaVik.UIKit.Control"/>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ToggleButton : ButtonBase
    {
        private bool value;
        private IElementRenderView<ToggleButton> view;
        private Func<bool> getValueFunc;
        private Action<bool> setValueFunc;
        private float maxWidth;
        private float maxHeight;
        private TextLayout textCache;

        public eCustomBrush SelectedBrush = eCustomBrush.WidgetForeground;

        public float MaxWidth
        {
            set
            {
                if (maxWidth != value)
                {
                    // The limit is stored only when a layout exists to receive it; the constructor
                    // always builds one.
                    if (textCache != null)
                    {
                        textCache.MaxWidth = value;
                        maxWidth = value;
                    }
                }
            }
        }

        public float MaxHeight
        {
            set
            {
                if (maxHeight != value)
                {
                    if (textCache != null)
                    {
                        textCache.MaxHeight = value;
                        maxHeight = value;
                    }
                }
            }
        }

        public TextLayout CachedText
        {
            get { return textCache; }
        }

        public Alignment NameAlignment = Alignment.MiddleCenter;

        private void OnRename(object sender, EventArgs e)
        {
            if (textCache != null)
            {
                // The old layout is disposed before it is replaced, so a rename does not leave an
                // undisposed layout behind.
                textCache.Dispose();
                textCache = null;
            }

            var bounds = Bounds;
            // The layout is built from the current Name and a local copy of Bounds and is always
            // centred; NameAlignment is not consulted here.
            textCache = InteractionContext.TextProvider.GetTextLayout(Name, ref bounds, Alignment.MiddleCenter);
            // A limit set through MaxWidth or MaxHeight carries over to the new layout.
            if (maxWidth != 0) textCache.MaxWidth = maxWidth;
            if (maxHeight != 0) textCache.MaxHeight = maxHeight;
        }

        /// <summary>
        /// Each delegate is used on its own: a null setter sends writes to the private field even
        /// while a getter supplies the reads.
        /// </summary>
        public void AttachDelegate(Func<bool> getValueFunc, Action<bool> setValueFunc)
        {
            this.getValueFunc = getValueFunc;
            this.setValueFunc = setValueFunc;
        }

        /// <summary>
        /// The value for the control.
        /// True: Selected
        /// False: Not selected
        /// </summary>
        public bool Value
        {
            get
            {
                if (getValueFunc != null)
                {
                    return getValueFunc.Invoke();
                }
                else
                {
                    return value;
                }
            }
            set
            {
                // Compares against the current effective value, so assigning the same value
                // neither calls the setter delegate nor raises ValueChanged.
                if (Value != value)
                {
                    if (setValueFunc != null)
                    {
                        setValueFunc.Invoke(value);
                    }
                    else
                    {
                        this.value = value;
                    }

                    RaiseValueChanged();
                }
            }
        }

        public IElementRenderView<ToggleButton> View
        {
            get { return view; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("View");
                }

                view = value;
            }
        }

        public event ToggleButtonEventHandler ValueChanged;

        private void RaiseValueChanged()
        {
            if (ValueChanged != null)
            {
                // The sender and the event data both carry this button.
                ValueChanged(this, new ControlEventArgs<ToggleButton>(this));
            }
        }

        public ToggleButton(bool defaultvalue)
            : this("", new RectangleF(0f, 0f, 20f, 20f), defaultvalue)
        {
        }

        public ToggleButton(string name, float x, float y, bool defaultvalue)
            : this(name, new RectangleF(x, y, 20f, 20f), defaultvalue)
        {
        }

        public ToggleButton(string name, RectangleF bounds, bool defaultvalue)
            : base(name, bounds)
        {
            // A default view is installed, and the View setter refuses null, so OnDraw always has
            // a view to call.
            view = new ToggleButtonView(this);
            value = defaultvalue;
            Renamed += OnRename;
            // Builds the first text layout at once, so InteractionContext.TextProvider must be set
            // before any ToggleButton is constructed.
            OnRename(this, EventArgs.Empty);
        }

        public override void MouseDown(MouseStateEventArgs args)
        {
            base.MouseDown(args);

            // The base handler runs first; a disabled button still passes through it but keeps its
            // value.
            if (args.LeftButton && Enabled)
            {
                Value = !Value;
            }
        }

        public override void KeyDown(KeyStateEventArgs args)
        {
            base.KeyDown(args);

            // The command key toggles the button only when no modifier keys are held and the
            // button is enabled and visible.
            if (CommandKey != null
                && CommmandKeyEnabled() &&
                Enabled && IsVisible &&
                CommandKey.Value == args.Key
                && args.Modifiers == 0)
            {
                Value = !Value;
            }
        }

        protected override void OnDraw(IFlareUIRenderer renderer)
        {
            view.Draw(renderer);
        }
    }
}
