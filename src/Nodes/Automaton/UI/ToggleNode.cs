/*
 * Publishes a toggle button's state as a bool output, with a parameter for showing the node title
 * on the button and registered bounds and padding properties. Each value change is recorded on an
 * undo stack, which AttachStack can swap for a shared one, and the state is serialized as the int
 * 1 or 0.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Commands;
using SeldaVik.Graph.Interface;
using SharpDX;
using SharpDX.Mathematics.Interop;
using System;
using System.Linq.Expressions;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.UI
{
    [RootPatchNode(Name = "Toggle", Category = "UI", SystemName = "flt.ui.toggle", Header = "Widget")]
    public class ToggleNode : BaseRootWidgetNodeInstance<ToggleButton>, ISerializableContent, IUndoable
	{
        private IDataSource<bool> output;
        INodeParameter<bool> showname;
        /// <summary>
        /// Local stack used until AttachStack supplies another; steps recorded before that stay on
        /// this one.
        /// </summary>
        UndoRedoStack undoStack =new UndoRedoStack();

        public bool ApplyPostProperties => true;

        protected override void Initialized()
        {
            control = new ToggleButton("", 0, 0, false);
            output = Container.CreateDataSource<bool>("Output");
            showname = Container.CreateParameter<bool>("Show Name", false);
            showname.ValueChanged += showname_ValueChanged;
            control.ValueChanged += control_ValueChanged;
            Container.RegisterProperty(control, () =>control.Bounds );
            Container.RegisterProperty(control, () => control.PaddingRectangle,"Inner Padding");
            // Title can be null; then the button name is never synced from it.
            if (Container.Title != null)
            {
                Container.Title.ValueChanged += showname_ValueChanged;
            }
        }

        void showname_ValueChanged(object sender, EventArgs e)
        {
            control.ShowName = showname.Value;
            // Both the Show Name parameter and a title change route here, so the label refreshes
            // whichever of them changes.
            if (Container.Title != null) control.Name = Container.Title.Value;
        }

        void control_ValueChanged(object source, ControlEventArgs<ToggleButton> args)
        {
            // Each change of the toggle's value pushes an undo step back to the other value.
            undoStack.ExecuteUndoAction(control.Value, !control.Value, f => { control.Value = f; });
        }
        public override void Evaluate()
        {
            output.Value = control.Value;
        }

        public void AttachStack(UndoRedoStack undoStack)
        {
           this.undoStack = undoStack;
        }

        public Type SerializedContentType => typeof(int);

        /// <summary>
        /// Any boxed int above zero reads as on: 2 becomes true, while 0 or -1 become false.
        /// </summary>
        public object SerializedContentObject { get => control.Value ? 1 : 0; set => control.Value = (int)value > 0; }
    }
}
