/*
 * Draws the incoming float list as a histogram and colours each value by threshold. Values above
 * "Error Level" get the error colour, values above "Warn Level" the warn colour, and all others
 * the ok colour. The node is marked AlwaysRun. Evaluate hands the list to the control, installs
 * GetColor as its colour selector and passes the input unchanged to "Output". The thresholds and
 * colours are data sinks read at call time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Graph.Interface;
using SeldaVik.API;
using SeldaVik.UIKit;
using items = SeldaVik.Core.IDataSource<System.Collections.Generic.IReadOnlyList<float>>;
using cyclicitems = SeldaVik.Core.IDataSource<System.Collections.Generic.IList<float>>;
using SharpDX;
using c4data = SeldaVik.Core.IDataSink<SharpDX.Color4>;
using levels = SeldaVik.Core.IDataSink<float>;
using SeldaVik.Core;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton
{
	[RootPatchNode(Name = "LevelHistogram",
					Category = "UI",
					SystemName = "flt.automaton.ui.levelhistogram",
        			Header = "Widget", 
                    AlwaysRun = true )]
	public class LevelHistogramNode : BaseRootWidgetNodeInstance<Histogram>
	{
		IDataSink<IReadOnlyList<float>> input;
		IDataSource<IReadOnlyList<float>> output;

        c4data colorGreen;
        c4data colorWarn;
        c4data colorRed;

        levels levelWarn;
        levels levelRed;


        bool exposed = false;
		
		protected override void Initialized()
		{
			control = new Histogram();
            control.DrawBackGround = true;
			
			// The sink defaults to an empty array. Evaluate still guards against a null value
			// arriving later.
			input = Container.CreateDataSink<IReadOnlyList<float>>("Input", new float[]{ });
            colorGreen = Container.CreateDataSink<Color4>("Ok Color", (Color4)Color.Green);
            colorWarn = Container.CreateDataSink<Color4>("Warn Color", (Color4)Color.Yellow);
            colorRed = Container.CreateDataSink<Color4>("Error Color", (Color4)Color.Red);

            levelWarn = Container.CreateDataSink<float>("Warn Level", 1.2f);
            levelRed = Container.CreateDataSink<float>("Error Level", 3f);

			Container.RegisterProperty(control, () => control.Bounds, "Bounds");
			Container.RegisterProperty(control, () => control.DrawBackGround, "Draw Background");
			Container.RegisterProperty(control, () => control.MinValue, "Minimum Value");
			Container.RegisterProperty(control, () => control.MaxValue, "Maximum Value");
			Container.RegisterProperty(control, () => control.Normalize, "Normalize");
			Container.RegisterProperty(control, () => control.Reverse, "Reverse");
			Container.RegisterProperty(control, () => control.Padding, "Padding");
            output = Container.CreateDataSource<IReadOnlyList<float>>("Output");

		}

        /// <summary>
        /// Both comparisons are strict and red is tested first. With the defaults 1.2 and 3, a
        /// value of 3 is yellow, 3.1 is red and 1.2 is green. If Warn Level exceeds Error Level,
        /// values above Error Level are still red.
        /// </summary>
        Color4 GetColor(float value)
        {
             if (value > levelRed.Value)
                return colorRed.Value;
            if (value > levelWarn.Value)
                return colorWarn.Value;

            return colorGreen.Value;
        }
			
		public override void Evaluate()
		{
		  
            // A null input becomes an empty array on the control, so the histogram always has a
            // non-null list to draw.
            if(input.Value != null)
                control.Data = input.Value ;
            else
                control.Data = new float[]{};

            // The same method group is assigned on every pass. Because GetColor reads the level
            // and colour sinks when it is called, edits to them apply without any extra wiring.
            control.colorSelector = GetColor;
		    // The raw input is forwarded, not control.Data. A null input therefore stays null on
		    // the output even though the control got an empty array.
		    output.Value = input.Value;
            
		}

        public bool IsExposed{ set { exposed = value; } }
	}

}
