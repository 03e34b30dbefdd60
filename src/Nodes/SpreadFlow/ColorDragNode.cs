/*
 * Wraps a color slider widget as a graph node with a Color parameter and an Output pin. Two
 * ValueChanged handlers copy values between the parameter and the control, and Evaluate copies the
 * control's color to the output. BeginDrag records the starting color. EndDrag hands the final
 * color, that starting color and ApplyColor to the undo stack, so undo works per drag rather than
 * per change.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Services;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.SpreadFlow
{
    [RootPatchNode(Name = "ColorEditor", Category = "UI", SystemName = "flt.autoù.ui.colordrag", Header = "Widget")]
    public class ColorDragNode : BaseRootWidgetNodeInstance<SliderColorLabel>, ISerializableContent, IUndoable
    {
        public bool ApplyPostProperties => false;

        protected override void Initialized()
        {
            output = Container.CreateDataSource<SharpDX.Color4>("Output");
            value = Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color.White);
            value.ValueChanged += Value_ValueChanged;
            control = new SliderColorLabel("", SharpDX.Vector2.Zero, SharpDX.Color.White);
            control.SetBounds(0, 0, 100, 30);
            control.ValueChanged += control_ValueChanged;
            control.BeginDrag += Control_BeginDrag;
            control.EndDrag += DragController_EndDrag;
        }
        private void Value_ValueChanged(object sender, System.EventArgs e)
        {
            control.Color = value.Value;
        }
        private void Control_BeginDrag(object sender, System.EventArgs e)
        {
            // Captured so EndDrag can pair it with the final color; if EndDrag fires without a
            // BeginDrag, the last stored or default color is used.
            oldColor = control.Color;
        }
        void control_ValueChanged(object source, System.EventArgs e)
        {
            value.Value = control.Color;
        }
        private SeldaVik.API.INodeParameter<SharpDX.Color4> value;
        private IDataSource<SharpDX.Color4> output;

        public override void Evaluate()
        {
            output.Value = control.Color;
        }

        public System.Type SerializedContentType => typeof(SharpDX.Color4);

        public object SerializedContentObject
        {
            get => control.Color;
            // The cast throws if the stored object is not a boxed Color4.
            set => control.Color = (SharpDX.Color4)value;
        }

        /// <summary>
        /// Replaces the stack created with the node; actions recorded before this call stay on the
        /// old stack.
        /// </summary>
        public void AttachStack(UndoRedoStack undoStack)
        {
            this.undoStack = undoStack;
        }

        SharpDX.Color4 oldColor;

        UndoRedoStack undoStack = new UndoRedoStack();
        private void DragController_EndDrag(object sender, System.EventArgs e)
        {
            undoStack.ExecuteUndoAction(control.Color,oldColor,ApplyColor);
        }

        /// <summary>
        /// Sets the parameter, whose ValueChanged handler then pushes the color back into the
        /// control.
        /// </summary>
        private void ApplyColor(SharpDX.Color4 c) { value.Value = c; }
    }
}
