/*
 * Presents a FolderBrowser widget as a graph node and publishes its current selection on the
 * "Folder" output. The "Root Folder" and "Re Scan" parameters reach the control only through
 * change handlers, while Evaluate pulls SelectedText on every pass. Recurse, PerPage and Cyclic
 * are exposed directly as control properties.
 */
using System;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.UIKit;
using SeldaVik.Runtime.Graph;
namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FolderBrowser",
                   Category = "UI",
                   SystemName = "flt.ui.folderbrowser",
                   Header = "Widget")]
    public class FolderBrowserNode : BaseRootWidgetNodeInstance<FolderBrowser>
    {
        private INodeParameter<bool> DoRescan;
        private INodeParameter<string> baseFolder;
        private Core.IDataSource<string> selectedpin;

        /// <summary>
        /// Always reports true. There is no setter or other state behind it.
        /// </summary>
        public bool PostAssign
        {
            get
            {
                return true;
            }
        }

        protected override void Initialized()
        {
            control = new FolderBrowser(8);
            selectedpin = Container.CreateDataSource<string>("Folder");
            baseFolder = Container.CreateParameter<string>("Root Folder","").SetStringType(Runtime.StringType.Folder);
            // The control only learns the root folder through this handler. Evaluate never pushes
            // it, so the folder takes effect only when the parameter's value changes.
            baseFolder.ValueChanged += this.Prbasefolder_ValueChanged;

            DoRescan = Container.CreateParameter<bool>("Re Scan",false).SetBoolBehaviour(Runtime.BoolBehaviour.Bang);
            // The handler ignores the new value, so any change of this bang parameter triggers a
            // rescan, whether it goes to true or back to false.
            DoRescan.ValueChanged += DoRescan_ValueChanged;

            Container.RegisterProperty(control, () => control.Recurse);
            Container.RegisterProperty(control, () => control.PerPage, "Per Page");
            Container.RegisterProperty(control, () => control.Cyclic, "Cyclic");
        }

        void DoRescan_ValueChanged(object sender, EventArgs e)
        {
            control.Scan();
        }

        private void Prbasefolder_ValueChanged(object sender, EventArgs e)
        {
            control.BaseFolder = baseFolder.Value;
        }

        public override void Evaluate()
        {
            // The selection is read fresh on each evaluation, so the output follows whatever the
            // control currently has selected.
            selectedpin.Value = control.SelectedText;
        }
    }
}
