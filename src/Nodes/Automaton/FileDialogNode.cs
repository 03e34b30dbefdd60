/*
 * Connects a FileSelectDialog to the graph. The Open, Next and Previous bool inputs drive the
 * dialog, and the current path goes out on the File output. TextContent lets the path be saved and
 * restored as text.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;
using SharpDX;
using G= System.Collections.Generic;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FileDialog", Category = "UI", SystemName = "flt.ui.filedialog", Header = "Widget")]
    public class FileDialogNode : BaseRootWidgetNodeInstance<FileSelectDialog>, ITextSerializableContent
    {
        IDataSource<string> selectedpin;
        IDataSink<bool> open;
        IDataSink<bool> next;
        IDataSink<bool> previous;

        protected override void Initialized()
        {
            control = new FileSelectDialog("", Vector2.Zero);
            selectedpin = Container.CreateDataSource<string>("File");
            open = Container.CreateDataSink<bool>("Open");
            next = Container.CreateDataSink<bool>("Next");
            previous = Container.CreateDataSink<bool>("Previous");
        }

        public override void Evaluate()
        {   
            // The three inputs are checked in order: Open, then Next, then Previous. Each one acts
            // on every evaluation while it is true, not just once when it changes.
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

            // The path is read after the navigation calls, so a Next or Previous from this run
            // shows up at once.
            selectedpin.Value = control.Path;
        }

        public string TextContent
        {
            get
            {
                return control.Path;
            }
            set
            {
                control.Path = value;
            }
        }
    }
}
