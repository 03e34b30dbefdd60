/*
 * Exposes a file selection dialog as a graph node. Three boolean inputs trigger Open, Next and
 * Previous, and a string output carries the selected path. Initialized must run before Evaluate,
 * because it creates the control and the pins that Evaluate reads. TextContent saves and restores
 * the path as text.
 */
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FileDialogBang", Category = "UI", SystemName = "flt.ui.filedialogbang", Header = "Widget")]
    public class FileDialogBangNode : BaseRootWidgetNodeInstance<FileSelectDialogBang>, ITextSerializableContent
    {
        private IDataSource<string> selectedpin;
        private IDataSink<bool> open, next, previous;

        protected override void Initialized()
        {
            control = new FileSelectDialogBang("", SharpDX.Vector2.Zero);
            control.SetRelative = false;
            selectedpin = Container.CreateDataSource<string>("File");
            open = Container.CreateDataSink<bool>("Open");
            next = Container.CreateDataSink<bool>("Next");
            previous = Container.CreateDataSink<bool>("Previous");
        }

        public override void Evaluate()
        {
            // The triggers are tested in turn, so if several are true in one call all of them run,
            // in the order Open, Next, Previous.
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
            selectedpin.Value = control.Path;
        }

        public string TextContent
        {
            get => control.Path;
            set => control.Path = value;
        }
    }
}
