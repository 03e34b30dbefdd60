/*
 * Save variant of the file dialog node. It has the same Open, Next and Previous triggers and the
 * same File output, but it turns MustExist off on its control and exposes the control's Filter as
 * a node property. Evaluate handles the triggers and then publishes the path.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FileDialogSaveBang", Category = "UI", SystemName = "flt.ui.filedialogsavebang", Header = "Widget")]
    public class FileDialogSaveBangNode : BaseRootWidgetNodeInstance<FileSelectDialogSaveBang>, ITextSerializableContent
    {
        private IDataSource<string> selectedpin;
        private IDataSink<bool> open, next, previous;

        protected override void Initialized()
        {
            control = new FileSelectDialogSaveBang("", SharpDX.Vector2.Zero);
            control.SetRelative = false;
            // Set before the pins are created, so the control is already configured when the first
            // Evaluate runs.
            control.MustExist = false;
            // Registers control.Filter with the container as a property of this node.
            Container.RegisterProperty(control, () => control.Filter);
            selectedpin = Container.CreateDataSource<string>("File");
            open = Container.CreateDataSink<bool>("Open");
            next = Container.CreateDataSink<bool>("Next");
            previous = Container.CreateDataSink<bool>("Previous");
        }    

        public override void Evaluate()
        {
            if (open.Value)
            {
                control.Open();
            }
            if (next.Value)
            {
                control.Next();
            }
            if (previous.Value)
            {
                control.Previous();
            }
            // Path is read after the triggers are handled, so the output reflects any change they
            // made during this call.
            selectedpin.Value = control.Path;
        }


        /// <summary>
        /// Saving and loading go through control.Path, so a loaded value reaches the output on the
        /// next Evaluate.
        /// </summary>
        public string TextContent
        {
            get => control.Path;
            set => control.Path = value;
        }
    }
}
