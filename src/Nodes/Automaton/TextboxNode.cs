/*
 * Wraps a text box control as a graph node whose text can be forced from an input pin, is
 * published on an output pin, and is saved and restored as plain text through TextContent.
 */
using System.Linq;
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

namespace SeldaVik.Nodes.Automaton
{
    /// <summary>
    /// this is a textbox implementation on node level
    /// </summary>
    [RootPatchNode(Name = "TextBox", Category = "UI", SystemName="flt.autom.ui.textbox", Header="Widget")]
    public partial class TextboxNode : BaseRootWidgetNodeInstance<TextBox>, ITextSerializableContent
    {
        IDataSink<string> input;
        IDataSink<bool> setinput;
        IDataSource<string> output;
        INodeParameter<bool> clipRectangle;

        protected override void Initialized()
        {
            this.input = this.Container.CreateDataSink<string>("Input");
            this.setinput = this.Container.CreateDataSink<bool>("Set Input");
            this.output = this.Container.CreateDataSource<string>("Output");

            // Defaults to true to match DoClipRectangle being set true on the new control below;
            // later changes reach the control through the handler.
            this.clipRectangle = this.Container.CreateParameter("Clip Rectangle", true);

            this.clipRectangle.ValueChanged += (s, e) => { control.DoClipRectangle = clipRectangle.Value; };

            this.control = new TextBox("", 0, 0, "", eTextMask.Any);
            this.control.IsCentered = false;
            this.control.DoClipRectangle = true;
        }

        /// <summary>
        /// Text serialization reads and writes the control's text directly, bypassing the Set Input
        /// pin.
        /// </summary>
        public string TextContent
        {
            get { return this.control.Text; }
            set { this.control.Text = value; }
        }

        public override void Evaluate()
        {
            // While Set Input is true the input replaces the text on every evaluation, so anything
            // the user types is overwritten until it goes false.
            if (this.setinput.Value)
                this.control.Text = this.input.Value;

            this.output.Value = this.control.Text;
        }

    }
}
