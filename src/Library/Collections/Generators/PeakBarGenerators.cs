/*
 * Produces boolean spreads of count slots from an index. Peak marks only the selected slot, Bar
 * marks it and every slot below, and Histo picks between them by mode. Peak and Bar both write
 * into the shared data field. For the inclusive modes, Histo reads that field back and copies it,
 * shifted by one, into dataExpand.
 */
using System.ComponentModel.Composition;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace SeldaVik.Library.Collections.Generators
{
    [Stateful]
    public class PeakBarGenerators
    {
        public enum Mode
        {
            Peak,
            Bar,
            PeakInclusive,
            BarInclusive
        }

        [Metadata("flt.library.collections.generators.peak", "Peak", "Generators", Author = "daldetro", HeaderKey = "")]
        [Operator(false)]
        [IfAnyChanged]
        public Spread<bool> Peak(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            // selected comes from InfiniteModIndexer of input against count, and slot i is true
            // only when it equals selected.
            var selected = Core.Utilities.InfiniteModIndexer(input, count);
            for (int i = 0; i < count; i++)
            {
                data[i] = selected == i;
            }
            return data;
        }

        [Metadata("flt.library.collections.generators.bar", "Bar", "Generators", Author = "daldetro", HeaderKey = "")]
        [Operator(false)]
        public Spread<bool> Bar(int input, [Default(1)] int count)
        {
            data.SliceCount = count;
            var selected = Core.Utilities.InfiniteModIndexer(input, count);
            for (int i = 0; i < count; i++)
            {
                // With selected 2 and count 4 the result is true, true, true, false.
                data[i] = selected >= i;
            }
            return data;
        }

        [Metadata("flt.library.collections.generators.histo", "Histo", "Generators", Author = "daldetro", HeaderKey = "")]
        [Operator(false)]
        public Spread<bool> Histo(int input, [Default(1)] int count, Mode mode)
        {
            if (mode == Mode.Peak)
            {
                return Peak(input, count);
            }

            if (mode == Mode.Bar)
            {
                return Bar(input, count);
            }

            // Inclusive modes build count+1 slots and drop slot 0, so a selection of 0 yields all
            // false. Bar with count 3 and selection 2 gives true, true, false.
            if (mode == Mode.PeakInclusive)
            {
                Peak(input, count + 1);
                dataExpand.SliceCount = count;
                for (int i = 0; i < count; i++)
                {
                    // This relies on Peak having just filled data; read before that call, data
                    // would still hold the previous result.
                    dataExpand[i] = data[i+1];
                }
                return dataExpand;
            }
            else
            {
                Bar(input, count + 1);
                dataExpand.SliceCount = count;
                for (int i = 0; i < count; i++)
                {
                    // Same shift as above, reading what Bar just wrote into data.
                    dataExpand[i] = data[i + 1];
                }
                return dataExpand;
            }
        }

        private Spread<bool> data = new Spread<bool>();
        private Spread<bool> dataExpand = new Spread<bool>();
    }
}
