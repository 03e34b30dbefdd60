/*
 * Wraps a one-dimensional slider and a two-dimensional XY slider as graph widget nodes. Each node
 * publishes its control's value on an output pin, persists it as serialized content and records
 * each finished drag on an undo stack. Each node builds its control in Initialized and wires
 * parameter change events into control properties. In Evaluate it copies the control's current
 * value to the output. Each undo stack starts as a private instance and is replaced when
 * AttachStack is called.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using SharpDX;
using SharpDX.Direct2D1;
using SeldaVik.Core;
using SeldaVik.UIKit;
using SeldaVik.UIKit.Controllers;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Properties;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.Core.Maths;
using SeldaVik.Hud.Base;
using SeldaVik.Core.Commands;
using Orientation = SeldaVik.Hud.Base.Layout.Orientation;


//the nodes namespace

namespace SeldaVik.Nodes.Automaton
{
    #region Slider Node
    [RootPatchNode(Name="Slider", Category="UI", SystemName="flt.ui.slider", Header="Widget", AlwaysRun=true)]
    public partial class SliderNode : BaseRootWidgetNodeInstance<Slider>, ISerializableContent, IUndoable
    {
        /// <summary>
        /// Fallback stack used until AttachStack supplies another; a drag's undo action goes to
        /// whichever stack is held when the drag ends.
        /// </summary>
        UndoRedoStack undoStack = new UndoRedoStack();

        public bool ApplyPostProperties { get { return true; } } 

        IDataSink<bool> setvalue;
        IDataSink<float> value;
        IDataSource<float> output;
        INodeParameter<bool> vertical;

        /// <summary>
        /// Need to suscribe to the enddrag event so that when the user release it,
        /// we create an undo action
        /// </summary>
        protected override void Initialized()
        {
            // The control starts 120 by 20 units, since .2f * 100 is 20, and it must exist before
            // the EndDrag subscription and the property registrations below, which dereference it.
            control = new Slider("", new RectangleF(0, 0, 120, .2f * 100), 0.4f);

            control.DragController.EndDrag += DragController_EndDrag;

            value = this.Container.CreateDataSink<float>("Value");
            setvalue = this.Container.CreateDataSink<bool>("Set Value");
            output = this.Container.CreateDataSource<float>("Output");

            // The control's orientation follows this parameter only through Vertical_ValueChanged,
            // which runs when the parameter changes.
            vertical = this.Container.CreateParameter("Vertical Alignment", false);

            #region Proerty registration

            // The range bounds are registered with control.Range as their owner, while the
            // remaining properties below use control itself.
            this.Container.RegisterProperty(control.Range, () => control.Range.MinValue, "Minimum Value");
            this.Container.RegisterProperty(control.Range, () => control.Range.MaxValue, "Maximum Value");

            this.Container.RegisterProperty(control, () => control.ShowValue, "Show Value");

            this.Container.RegisterProperty(control, () => control.Bounds);

            this.Container.RegisterProperty(control, () => control.PaddingRectangle, "Inner Padding");

            this.Container.RegisterProperty(control, () => control.ShowActiveArea, "Show Active Area");
            this.Container.RegisterProperty(control, () => control.SliderWidth, "Slider Width");

            #endregion
           
            this.vertical.ValueChanged += Vertical_ValueChanged;
        }

        void DragController_EndDrag(object sender, EventArgs e)
        {
            // Runs when the user releases the slider. It passes the value after the drag, the X
            // component of the value saved when the drag began, and a setter that writes a float
            // back into the control.
            undoStack.ExecuteUndoAction(control.Value, control.DragController.OriginalValue.X, f => control.Value = f);
        }

        void Vertical_ValueChanged(object sender, EventArgs e)
        {
            control.Orientation = vertical.Value ? Orientation.Vertical : Orientation.Horizontal;
        }

        #region Access / Render / Interact

        public override void Evaluate()
        {
            // While Set Value is true the Value input overrides any user change on every
            // evaluation; output is written afterwards, so with Set Value true and Value 0.7 the
            // output is 0.7 in the same pass.
            if (setvalue.Value)
                control.Value = value.Value;

            output.Value = control.Value;
        }

        #endregion

        #region ISerializableContent
        public Type SerializedContentType
        {
            get { return typeof(float); }
        }

        public Object SerializedContentObject
        {
            get { return control.Value; }
            set
            {
                // The incoming object must be a boxed float; a boxed double or int fails the
                // unboxing cast with an InvalidCastException.
                control.Value = (float)value;
            }
        }



        #endregion

        /// <summary>
        /// Replaces the current stack, so later drag ends record into the supplied one while
        /// earlier actions stay on the old stack.
        /// </summary>
        public void AttachStack(UndoRedoStack undoStack)
        {
            this.undoStack = undoStack;
        }
    }

    #endregion

    #region SliderXY Node

    [RootPatchNode(Name = "SliderXY", Category = "UI", SystemName = "flt.ui.sliderxy", Header="Widget")]
    public partial class SliderXYNode : BaseRootWidgetNodeInstance<SliderXY>, ISerializableContent, IUndoable
    {
        UndoRedoStack undoStack = new UndoRedoStack();

        public bool ApplyPostProperties { get { return true; } } 

        IDataSource<Vector2> output;
        INodeParameter<Vector2> fmin;
        INodeParameter<Vector2> fmax;
        INodeParameter<bool> showLines;

        INodeParameter<int> cursorRadius;

        protected override void Initialized()
        {
            output = this.Container.CreateDataSource<Vector2>("Output");
            fmin = this.Container.CreateParameter("MinValue", new Vector2(-1f, -1f));
            fmax = this.Container.CreateParameter("MaxValue", new Vector2(1, 1));
            showLines = this.Container.CreateParameter("Show Lines", false);
            cursorRadius = this.Container.CreateParameter("Cursor Radius", 4);

            // Both bounds share one handler that copies the full min and max pair, so a change to
            // either parameter leaves the control with the current values of both.
            fmax.ValueChanged += fmax_ValueChanged;
            fmin.ValueChanged += fmax_ValueChanged;

            showLines.ValueChanged += (s, e) => { control.DrawLine = showLines.Value; };
            cursorRadius.ValueChanged += (s, e) => { control.CursorRadius = cursorRadius.Value; };

            this.control = new SliderXY("", 0, 0, Vector2.Zero);
            // The bounds are copied from the parameters' starting values, (-1,-1) and (1,1), right
            // after construction, because fmax_ValueChanged only runs when a parameter changes.
            this.control.MinValue = fmin.Value; this.control.MaxValue = fmax.Value;

            control.DragController.EndDrag += DragController_EndDrag;
        }

        void DragController_EndDrag(object sender, EventArgs e)
        {
            // Unlike the one-dimensional slider, the whole Vector2 drag origin is recorded, with a
            // setter that writes a Vector2 back into the control.
            undoStack.ExecuteUndoAction(control.Value, control.DragController.OriginalValue, f => control.Value = f);
        }

        void fmax_ValueChanged(object sender, EventArgs e)
        {
            control.MinValue = fmin.Value;
            control.MaxValue = fmax.Value;
        }

        #region Access / Render / Interact

        /// <summary>
        /// The node creates no input pin for the value, so it changes only through dragging,
        /// deserialization or undo, and Evaluate just mirrors it.
        /// </summary>
        public override void Evaluate()
        {
            this.output.Value = this.control.Value;
        }

        #endregion

        #region ISerializableContent
        public Type SerializedContentType
        {
            get { return typeof(Vector2); }
        }

        public Object SerializedContentObject
        {
            get { return this.control.Value; }
            set
            {
                this.control.Value = (Vector2)value;
            }
        }

        public void AttachStack(UndoRedoStack undoStack)
        {
            this.undoStack = undoStack;
        }
        #endregion
    }

    #endregion

}
