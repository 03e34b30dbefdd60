/*
 * Keeps a running maximum of integer inputs in instance state and reports it on every call.
 */
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;

using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible( false )]
    public class RunningMaxInt
    {
        private const int DefaultElementCount = 10;

        private int maxVal;

        [Metadata( "flt.library.base.animation.runningaverageint" , "RunningAverageInt" ,
            "Value",
            Author = "Seldavik" ,
            Help = "Computes Min/Max and Average for every frame" )]
        [Slicewise( false )]
        [Operator(false)]
        public void ApplyAllTime( int input
            , [Default( true )]bool reset
            , [Default( DefaultElementCount )]int elementCount
            , out int maximumValue )
        {
            // reset defaults to true, so the maximum restarts on each call unless the caller
            // passes false. While reset is on, the output always equals the current input,
            // including int.MinValue.
            if ( reset == true ) {
                this.maxVal = int.MinValue;
            }

            // Example: inputs 3, 7, 5 after a reset, with reset false, give 3, 7, 7. A new
            // instance starts at 0, so negative inputs do not show until the first reset.
            if ( input > maxVal ) {
                this.maxVal = input;
            }

            maximumValue = this.maxVal;
        }
    }
}
