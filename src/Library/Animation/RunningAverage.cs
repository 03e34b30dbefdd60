/*
 * Keeps a buffer of float samples whose length follows elementCount. Each call can store the
 * input, then reports the minimum, maximum and mean of the slots written so far. The buffer and
 * the write position persist between calls, so each result depends on the calls before it.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Animation
{
    [Stateful]
    [ComVisible(false)]
    public class RunningAverage
    {
        const int DefaultElementCount = 10;
        Spread<float> data = new Spread<float>(DefaultElementCount);
        int writeOffset;

        [Metadata(
            "flt.library.base.animation.runningaverage",
            "RunningAverage",
            "Value",
            Author="Seldavik",
            Help="Computes Min/Max and Average for every frame"
            )]
        [Slicewise(false)]
        [Operator(false)]
        public void ApplyAllTime(float input, 
            [Default(true)] bool append,
            [Default(DefaultElementCount)] int elementCount,
            out float average, out float maximumValue, out float minimumValue)
        {
            // A zero or negative length gives all-zero outputs and leaves the buffer and the write
            // position untouched.
            if(elementCount <= 0)
            {
                average = 0f;
                minimumValue = 0f;
                maximumValue = 0f;
                return;
            }

            // Changing the length restarts the write position at zero, so values kept from before
            // are not counted again until they are overwritten.
            if(data.SliceCount != elementCount)
            {
                data.SliceCount = elementCount;
                writeOffset = 0;
            }

            // We only want to sample stuff that is actually set.
                    
            if(append)
                data[writeOffset++] = input;
        
            // Only slots below the write position are read, capped at the buffer length. With
            // elementCount 10 after three appends, actual is 3 and the mean covers data[0] to
            // data[2].
            int actual = Math.Min(writeOffset, data.SliceCount);
                      
            if(actual == 0)
            {
                average = 0f;
                minimumValue = 0f;
                maximumValue = 0f;
                return;
            }
               
            maximumValue = float.MinValue;
            minimumValue = float.MaxValue;
            average = 0f;
            for(int i = 0; i < actual; i++)
            {
                float val = data[i];
                minimumValue = (minimumValue < val) ? minimumValue : val;
                maximumValue = (maximumValue > val) ? maximumValue : val;
                average += val;
            }
                
            average /= actual;
        }
    }
}
