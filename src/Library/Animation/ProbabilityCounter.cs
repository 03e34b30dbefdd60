/*
 * Gates a stream of true inputs: each true input draws a random number and advances an internal
 * tally, and on every count-th one the output is true with the given probability. The out
 * parameter reports how many times the output has been true so far, and changing the seed
 * recreates the generator.
 */
namespace SeldaVik.Library.Animation
{
    using System;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    [Stateful]
    public class ProbabilityCounter
    {
        System.Random random = new Random();
        int counter;
        float lastValue = 0;
        int validCounts = 0;
        int currentSeed;

        [Metadata("flt.library.base.animation.probabilitycounter", "ProbabilityCounter", "Animation",
            SubCategory = "",
            Author = "Seldavik", Help = "")]
        [Slicewise(false)]
        [Operator(false)]
        public bool Probability(int seed, out int counter, bool value, int count = 1, float probability = 1)
        {
            // currentSeed starts at 0, so a seed of 0 keeps the unseeded generator created with
            // the field.
            if (seed != currentSeed)
            {
                random = new Random(seed);
                currentSeed = seed;
            }

            bool output = false;
            if (value)
            {
                lastValue = (float)random.NextDouble();
                this.counter++;

                // With count 3, only the 3rd, 6th and 9th true inputs can fire, and a count of 0
                // never fires.
                if(count != 0 && this.counter % count == 0)
                {
                    // A probability of 1 gives a threshold of 0, which NextDouble always meets; a
                    // probability of 0 gives a threshold of 1, which it never reaches.
                    output = lastValue >= 1 - probability;
                }

            }

            if (output)
                validCounts++;

            counter = validCounts;

            return output;
        }
    }
}
