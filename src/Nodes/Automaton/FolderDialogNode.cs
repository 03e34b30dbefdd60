/*
 * Wraps a FolderSelectDialog as a node and republishes its Path on the "File" output at each
 * evaluation. The same path is the node's serialized text content, so a restored path appears on
 * the output at the next Evaluate.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.UIKit;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;
namespace SeldaVik.Nodes.Automaton
{
    [RootPatchNode(Name = "FolderDialog",
               Category = "UI",
               SystemName = "flt.ui.folderdialog",
               Header = "Widget")]
    public class FolderDialogNode : BaseRootWidgetNodeInstance<FolderSelectDialog>, ITextSerializableContent
    {
        private Core.IDataSource<string> selectedpin;

        protected override void Initialized()
        {
            control = new FolderSelectDialog();
            selectedpin = Container.CreateDataSource<string>("File");
        }

        public override void Evaluate()
        {
            selectedpin.Value = control.Path;
        }

        /// <summary>
        /// Reads and writes control.Path directly. This text is what the node saves and restores.
        /// </summary>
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
