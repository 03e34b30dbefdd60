/*
 * Puts a FileBrowser widget into the graph. Path sets its base folder, and Scroll moves the
 * selection. A Re Scan bang re-reads the folder. Evaluate applies scroll and folder changes on
 * each run, then outputs the selected text. TextContent saves and restores that selection as text.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.UIKit;
using SharpDX;
using G = System.Collections.Generic;

namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FileBrowser", Category = "UI", SystemName = "flt.ui.filebrowser", Header = "Widget")]
    public class FileBrowserNode : BaseRootWidgetNodeInstance<FileBrowser>, ITextSerializableContent
    {
        IDataSink<string> folder;
        IDataSink<int> scroll;
        INodeParameter<bool> DoRescan;
        IDataSource<string> selectedpin;

        protected override void Initialized()
        {
            control = new FileBrowser(Vector2.Zero, 8);
            selectedpin = Container.CreateDataSource<string>("File");

            folder = Container.CreateDataSink<string>("Path");
            scroll = Container.CreateDataSink<int>("Scroll");
            // The Bang behaviour makes this a momentary trigger. Its ValueChanged event calls
            // Scan.
            DoRescan = Container.CreateParameter<bool>("Re Scan", false).SetBoolBehaviour(BoolBehaviour.Bang);
            DoRescan.ValueChanged += DoRescan_ValueChanged;

            Container.RegisterProperty<bool>(control, () => control.Recurse);
            Container.RegisterProperty<bool>(control, () => control.PerPage, "Per Page");
            Container.RegisterProperty<bool>(control, () => control.Cyclic, "Cyclic");
        }

        private void DoRescan_ValueChanged(object sender, EventArgs e)
        {
            control.Scan();
        }

        public override void Evaluate()
        {
            // Scroll acts on sign only: any positive value calls Up and any negative value calls
            // Down. A held non-zero value moves one step on every evaluation.
            if (scroll.Value != 0)
            {
                if (scroll.Value > 0)
                {
                    control.Up();
                }
                if (scroll.Value < 0)
                {
                    control.Down();
                }
            }

            // BaseFolder is assigned only when the path differs, so an unchanged path does not
            // reset the browser on each run.
            if (folder.Value != control.BaseFolder)
            {
                control.BaseFolder = folder.Value;
            }

            // The output is read after scrolling and the folder update, so it reflects this run's
            // changes.
            selectedpin.Value = control.SelectedText;
        }

        public string TextContent
        {
            get
            {
                return control.SelectedText;
            }
            set
            {
                control.SelectedText = value;
            }
        }
    }
}
