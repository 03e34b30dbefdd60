/*
 * Wraps a step sequencer control as a graph node with one boolean output pin per track. Evaluate
 * advances the sequencer one step whenever the Step Next input is true, then copies each track's
 * current value to its pin. Changing the track or step count replaces the control and resizes the
 * pin group to the track count.
 */
using System;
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
using SeldaVik.Hud.Base;

namespace SeldaVik.Nodes.Automaton
{
    /// <summary>
    /// a sequencer outputs for each track or note size defined by the user the logical value of the corresponding note
    /// </summary>
    [RootPatchNode(Name = "StepSequencer", Category = "UI", SystemName = "flt.ui.stepsequencer", Header = "Widget")]
    public partial class StepSequencerNode : BaseRootWidgetNodeInstance<StepSequencer>
    {
        INodeParameter<int> trackCount, stepCount;
        IDataSink<bool> stepNext;


        #region Variations, LUTs

        PinGroup<IDataSource<bool>> outputs;

        #endregion


        protected override void Initialized()
        {
            this.trackCount = this.Container.CreateParameter("Track Count", 8);
            this.stepCount = this.Container.CreateParameter("Step Count", 8);

            this.trackCount.ValueChanged += StepCount_ValueChanged;
            this.stepCount.ValueChanged += StepCount_ValueChanged;

            // Pins are built on demand through CreatePin, so resizing to 8 yields pins named
            // output 0 through output 7.
            outputs = new PinGroup<IDataSource<bool>>(this.Container.PinFactory, CreatePin);
            outputs.Resize(8);

            this.stepNext = this.Container.CreateDataSink<bool>("Step Next");
            this.control = new StepSequencer(stepCount.Value, trackCount.Value);
        }

        void StepCount_ValueChanged(object sender, EventArgs e)
        {
            // A new control is built rather than resized, so the previous sequencer's state is not
            // carried over to it.
            this.control = new StepSequencer(stepCount.Value, trackCount.Value);
            outputs.Resize(trackCount.Value);
        }

        IDataSource<bool> CreatePin(int i)
        {
            return this.Container.CreateDataSource<bool>("output " + i.ToString());
        }

        #region Access / Render

        public override void Evaluate()
        {
            // Steps once per evaluation in which Step Next reads true, so a true held for three
            // evaluations advances three steps.
            if (stepNext.Value)
                this.control.StepNext();

            for(int i = 0; i < control.TrackCount; ++i)
            {
                outputs.Pins[i].Value = this.control.ValueAt(i);
            }
        }

        #endregion

    }
}
