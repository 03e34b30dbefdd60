/*
 * Keeps a rolling history of float spreads, newest first, with at most frameCount entries. On each
 * call it can push a copy of input to the front and drop the oldest entry past the cap. It then
 * passes the whole history to Flatten, which fills output and outputBucketSize. Raising reset, or
 * changing frameCount, clears the history first.
 */
using System.Runtime.InteropServices;
using SeldaVik.Runtime.Attributes;
using System.Collections.Generic;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Collections.Spreads
{
    [ServiceImporter]
    [ComVisible(false)]
    public class QueueOperations
    {
        private List<Spread<float>> queue = new List<Spread<float>>();
        private int currentFrameCount;

        [Metadata(
            "flt.library.collections.value.queue",
            "Queue",
            "Value",
            SubCategory = "",
            Author = "jdoe",
            HeaderKey = "LambdaProcessor"
            )]
        [Operator(false)]
        public void Queue(Spread<float> input, bool insert, int frameCount, bool reset, ref Spread<float> output,
            ref Spread<int> outputBucketSize)
        {
            // A frameCount of zero or less empties both outputs and returns early, leaving the
            // history and currentFrameCount as they are.
            if (frameCount <= 0)
            {
                output.SliceCount = 0;
                outputBucketSize.SliceCount = 0;
                return;
            }

            //Reset
            if (reset || currentFrameCount != frameCount)
            {
                // Any change of frameCount, for example from 3 to 5, clears the history just as
                // reset does.
                currentFrameCount = frameCount;
                queue.Clear();
                output.SliceCount = 0;
                outputBucketSize.SliceCount = 0;
            }

            // Insert if trigger is positive
            if (insert)
            {
                //Add values
                Spread<float> newList = new Spread<float>(input.SliceCount);
                // The values are copied into a new spread, so the stored history does not share
                // the caller's spread object.
                for (int i = 0; i < input.SliceCount; i++) newList[i] = input[i];
                // Index 0 is the newest entry. With frameCount 2 and pushes A, B, C, the list ends
                // as [C,B].
                queue.Insert(0, newList);
                // One removal is enough, because each call adds at most one entry and any change
                // of frameCount has already cleared the list.
                if (queue.Count > frameCount) queue.RemoveAt(queue.Count - 1);
            }

            //Flatten
            queue.Flatten(output, outputBucketSize);
        }
    }
}
