/*
 * Static node operators that reshape, sort, combine and filter `Spread<T>` collections for the
 * host's `FunctionLibrary`/`Metadata` registration. Each method reads its input spreads, sets
 * `SliceCount` on its `ref` outputs and then fills them. Methods keep no shared state, so each
 * call stands alone. Several methods come in families that feed one another: `PrefixSum` and
 * `WriteTable` turn a per-item count table into write offsets and a slot-to-source map. `Select`
 * and `SelectBool` return former indices so results can be traced back to their source slices.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using SharpDX;
using SharpDX.Direct2D1;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Collections.Spreads
{
    [FunctionLibrary("SpreadOperations"), ComVisible(false)]
    public static class SpreadOperations
    {
        // Sorting
        [Metadata("flt.library.collections.generic.sort", "Sort", "Generic", SubCategory = "", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Sort<T>(Spread<T> input, ref Spread<T> output)
        {
            // Sorts a copy of the input in ascending order using the default comparer for T; a T
            // with no default ordering makes `Array.Sort` throw `InvalidOperationException`.
            var inputCount = input.SliceCount;
            output.SliceCount = inputCount;

            // An empty input leaves an empty output and skips the copy and sort.
            if (inputCount == 0) return;

            // Copy the array first so the table doesn't get shuffled.
            Array.Copy(input.Buffer, output.Buffer, inputCount);

            // Only the first inputCount elements are sorted, so any spare buffer capacity beyond
            // the slice count is left untouched.
            Array.Sort(output.Buffer, 0, inputCount);
        }

        // IndexSorting
        [Metadata("flt.library.collections.generic.sortindices", "Sort", "Generic", SubCategory = "Indices", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SortIndices<T>(Spread<T> input, ref Spread<T> output, ref Spread<int> outputIndices)
        {
            // Produces the sorted values plus, for each sorted slot, the position that value held
            // in the input.
            var inputCount = input.SliceCount;
            output.SliceCount = inputCount;
            outputIndices.SliceCount = inputCount;
            
            if (inputCount == 0) return;
            
            // Prefill indices table
            var indices = outputIndices.Buffer;
            for (int i = 0; i < inputCount; i++)
            {
                // Starting with the identity permutation 0..n-1 lets the paired sort carry each
                // index along with its key.
                indices[i] = i;
            }

            // Copy the array first so the table doesn't get shuffled
            Array.Copy(input.Buffer, output.Buffer, inputCount);

            // `Array.Sort` with a keys array and an items array moves `indices` in step with the
            // values. For input [30,10,20] this gives values [10,20,30] and indices [1,2,0]. The
            // sort is not stable, so equal values may come out with their indices in any relative
            // order.
            Array.Sort(output.Buffer, indices, 0, inputCount);
        }

        [Metadata("flt.library.collections.int.prefixsum", "PrefixSum", "Integer", SubCategory = "", Author = "devuser", Help = "Performs prefix sum indices compaction from a count table"), Operator]
        public static void PrefixSum(Spread<int> input, ref Spread<int> output)
        {
            // Computes an exclusive prefix sum: each output slot holds the total of all counts
            // before it.
            int Count = input.SliceCount;
            output.SliceCount = Count;
            
            if (Count == 0) return;
            
            var src = input.Buffer;
            var dst = output.Buffer;
            
            int sum = 0;
            for (int i = 0; i < Count; i++)
            {
                // The running sum is written before it is updated, so for counts [2,0,3] the
                // output is [0,2,2]. The grand total of 5 is never emitted and has to be taken
                // from the last offset plus the last count.
                dst[i] = sum;
                sum += src[i];
            }
        }
        
        [Metadata("flt.library.collections.bool.prefixsum", "PrefixSum", "Boolean", SubCategory = "", Author = "devuser", Help = "Performs prefix sum indices compaction from a bool table"), Operator]
        public static void PrefixSumBoolean(Spread<bool> input, ref Spread<int> output)
        {
            // Same exclusive prefix sum as `PrefixSum`, with true counting as 1 and false as 0.
            int Count = input.SliceCount;
            output.SliceCount = Count;
            
            if (Count == 0) return;
            
            var src = input.Buffer;
            var dst = output.Buffer;

            int sum = 0;
            for (int i = 0; i < Count; i++)
            {
                dst[i] = sum;
                // For [true,false,true,true] the output is [0,1,1,2]: every true slot gets its
                // position in a compacted list, while false slots repeat the next offset.
                sum += src[i] ? 1 : 0;
            }
        }
        
        [Metadata("flt.library.collections.int.writesumtable", "SummedTable", "Integer", SubCategory = "PrefixSum", Author = "devuser", Help = "Builds a write table froma compacted prefix sum table"), Operator]
        public static void WriteTable(Spread<int> input, ref Spread<int> output)
        {
            // Expands a count table into one entry per item, each holding the index of the count
            // it came from.
            int Count = input.SliceCount;
            
            if (Count == 0)
            {
                output.SliceCount = 0;
                return;
            }
            
            // The first pass totals the counts so the output can be sized once before writing.
            int sum = 0;
            for( int i=0; i<Count; i++ )
            {
                sum += input[i];    
            }
            
            int index = 0;
            output.SliceCount = sum;
            for( int i=0; i<Count; i++ )
            {
                int itemCount = input[i];
                
                for (int j = 0; j < itemCount; j++)
                {
                    // For counts [2,0,3] the total is 5 and the output is [0,0,2,2,2]; a zero
                    // count contributes nothing.
                    output[index++] = i;
                }
            }
        }
        
        [Metadata("flt.library.collections.generic.connectall", "ConnectAll", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void ConnectAll<TItem>(Spread<TItem> input1, Spread<TItem> input2, ref Spread<TItem> outputFrom, ref Spread<TItem> outputTo) 
        {
            // Pairs every item of input1 with every item of input2, in row-major order.
            if (SpreadUtilities.SpreadMax(input1, input2) == 0)
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            // The output length is the product of both counts, so if one input is empty and the
            // other isn't, both outputs end up empty.
            outputFrom.SliceCount = input1.SliceCount * input2.SliceCount;
            outputTo.SliceCount = input1.SliceCount * input2.SliceCount;
            
            var outFrom = outputFrom.Buffer;
            var outTo = outputTo.Buffer;
            
            int I = 0;
            for (int i = 0; i < input1.SliceCount; i++) 
            {
                var item = input1[i];
                for (int j = 0; j < input2.SliceCount; j++) 
                {
                    var item2 = input2[j];

                    // For input1 [a,b] and input2 [x,y,z] the from-spread is [a,a,a,b,b,b] and the
                    // to-spread is [x,y,z,x,y,z].
                    outFrom[I] = item;
                    outTo[I] = item2;
                    
                    I++;
                }
            }
        }

        [Metadata("flt.library.collections.generic.connectall.3d.distance", "ConnectAll", "3d", SubCategory = "Distance", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void ConnectAll3dDistance(Spread<Vector3> input1, Spread<Vector3> input2, float minimumDistance, [Default(1f)] float maximumDistance, ref Spread<Vector3> outputFrom, ref Spread<Vector3> outputTo) 
        {
            // Same row-major pairing as `ConnectAll`, but only pairs whose distance lies within
            // [minimumDistance, maximumDistance] are kept.
            if (input1.SliceCount == 0 || input2.SliceCount == 0) 
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }

            var max = maximumDistance;
            var min = minimumDistance;
            
            // precalc squared
            max = max*max;
            // Comparing squared distance with squared bounds avoids a square root per pair. With
            // min 0.5 and max 1 the bounds become 0.25 and 1, so a pair 0.8 apart (squared 0.64)
            // is kept. Squaring drops the sign, so a negative bound acts like its absolute value.
            min = min*min;

            // The buffers are sized for the worst case where every pair passes. They are trimmed
            // to the number of accepted pairs afterwards.
            outputFrom.SliceCount = input1.SliceCount * input2.SliceCount;
            outputTo.SliceCount = input1.SliceCount * input2.SliceCount;
    
            var outFrom = outputFrom.Buffer;
            var outTo = outputTo.Buffer;
    
            int pointCount = 0;
            for (int i = 0; i < input1.SliceCount; i++) 
            {
                var p1 = input1[i];
                for (int j = 0; j < input2.SliceCount; j++) 
                {
                    var p2 = input2[j];
                    var pdist = Vector3.DistanceSquared(p1, p2); 
                    
                    // Both bounds are inclusive; pointCount advances only on a match, so accepted
                    // pairs are packed at the front of the buffers.
                    if (pdist >= min && pdist <= max) 
                    {
                        outFrom[pointCount] = p1;
                        outTo[pointCount] = p2;
                        pointCount++;
                    }
                }
            }
            // Shrinks both outputs to the pairs actually written, which may be zero.
            outputFrom.SliceCount = pointCount;
            outputTo.SliceCount = pointCount;
        }
        
        [Metadata("flt.library.collections.generic.connectall.2d.distance", "ConnectAll", "2d", SubCategory = "Distance", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void ConnectAll2dDistance(Spread<Vector2> input1, Spread<Vector2> input2, float minimumDistance, [Default(1f)] float maximumDistance, ref Spread<Vector2> outputFrom, ref Spread<Vector2> outputTo) 
        {
            // Two-dimensional counterpart of `ConnectAll3dDistance`, with the same squared
            // inclusive bounds, worst-case sizing and final trim.
            if (input1.SliceCount == 0 || input2.SliceCount == 0) 
            {
                outputFrom.SliceCount = 0;
                outputTo.SliceCount = 0;
                return;
            }
            
            var max = maximumDistance;
            var min = minimumDistance;
            
            // precalc squared
            max = max*max;
            min = min*min;

            outputFrom.SliceCount = input1.SliceCount * input2.SliceCount;
            outputTo.SliceCount = input1.SliceCount * input2.SliceCount;
    
            var outFrom = outputFrom.Buffer;
            var outTo = outputTo.Buffer;
            
            int pointCount = 0;
            for (int i = 0; i < input1.SliceCount; i++) 
            {
                var p1 = input1[i];
                for (int j = 0; j < input2.SliceCount; j++) 
                {
                    var p2 = input2[j];
                    // `DistanceSquared` is compared against the squared bounds computed above.
                    var pdist = Vector2.DistanceSquared(p1, p2); 
                    
                    if (pdist >= min && pdist <= max) 
                    {
                        outFrom[pointCount] = p1;
                        outTo[pointCount] = p2;
                        pointCount++;
                    }
                }
            }
            // Trims both outputs to the accepted pair count.
            outputFrom.SliceCount = pointCount;
            outputTo.SliceCount = pointCount;
        }

        [Metadata("flt.library.collections.generic.empty", "Empty", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Empty<TItem>(ref Spread<TItem> output) 
        {
            output.SliceCount = 0;
        }

        [Metadata("flt.library.collections.generic.count", "Count", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static int Count<TItem>(Spread<TItem> input) 
        {
            return input.SliceCount;
        }

        [Metadata("flt.library.collections.generic.firstordefault", "FirstOrDefault", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static TItem FirstOrDefault<TItem>(Spread<TItem> input) 
        {
            // An empty spread yields `default(TItem)`, which is indistinguishable from a real
            // first element that equals the default.
            return input.SliceCount > 0?input[0]:default(TItem);
        }

        [Metadata("flt.library.collections.generic.firstindexof", "FirstIndexOf", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static int FirstIndexOf<TItem>(Spread<TItem> input, TItem search, out bool isFound)
        {
            // Linear search that stops at the first match.
            for (int i = 0; i < input.SliceCount; i++) 
            {
                var item = input[i];
                // `object.Equals` accepts nulls on either side and uses the item's own `Equals`
                // override; for value types both arguments are boxed.
                if (object.Equals(item, search)) 
                {
                    isFound = true;
                    return i;
                }
            }
            // When nothing matches, the method returns -1 with `isFound` false, so callers can
            // test either.
            isFound = false;
            return -1;
        }

        [Metadata("flt.library.collections.generic.splitfirst", "SplitFirst", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SplitFirst<TItem>(Spread<TItem> input, ref Spread<TItem> firstElement, ref Spread<TItem> otherElements) 
        {
            if (input.SliceCount == 0) 
            {
                firstElement.SliceCount = 0;
                otherElements.SliceCount = 0;
                return;
            }

            // For [a,b,c] the first element is [a] and the rest is [b,c]. A one-slice input leaves
            // the rest empty.
            firstElement.SliceCount = 1;
            otherElements.SliceCount = input.SliceCount - 1;
            firstElement[0] = input[0];
            for (int i = 0; i < input.SliceCount - 1; i++) 
            {
                // Shifts down by one, so `otherElements[i]` comes from `input[i + 1]`.
                otherElements[i] = input[i + 1];
            }
        }
        
        [Metadata("flt.library.collections.generic.splitlast", "SplitLast", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SplitLast<TItem>(Spread<TItem> input, ref Spread<TItem> otherElements, ref Spread<TItem> lastElement) 
        {
            if (input.SliceCount == 0) 
            {
                lastElement.SliceCount = 0;
                otherElements.SliceCount = 0;
                return;
            }

            // For [a,b,c] the other elements are [a,b] and the last element is [c]. A one-slice
            // input leaves the others empty.
            otherElements.SliceCount = input.SliceCount - 1;
            lastElement.SliceCount = 1;
            for (int i = 0; i < input.SliceCount - 1; i++) 
            {
                otherElements[i] = input[i];
            }
            lastElement[0] = input[input.SliceCount - 1];
        }

        [Metadata("flt.library.collections.generic.elementat", "ElementsAt", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SlicesAt<TItem>(Spread<TItem> input, Spread<int> sliceIndex, ref Spread<TItem> output) 
        {
            // Gathers input slices at the given indices; the output length always follows the
            // index spread, not the input.
            if (SpreadUtilities.SpreadMax(input, sliceIndex) == 0)
            {
                output.SliceCount = 0;
                return;
            }

            output.SliceCount = sliceIndex.SliceCount;
            for (int i = 0; i < output.SliceCount; i++) {
                // Each index goes straight to the input indexer, so [2,0,2] on [a,b,c] gives
                // [c,a,c]; repeated indices repeat the value.
                output[i] = input[sliceIndex[i]];
            }
        }

        [Metadata("flt.library.collections.generic.elementatscalar", "ElementAt", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SliceAt<TItem>(Spread<TItem> input, int sliceIndex, ref TItem output) 
        {
            // A null or empty input yields `default(TItem)`. Otherwise `sliceIndex` is handed to
            // the spread's indexer as is.
            output = input == null ? default(TItem) : 
                     input.SliceCount <= 0 ? default(TItem) : input[sliceIndex];
        }

        [OpenGeneric(), Metadata("flt.library.collections.generic.flattenifthenelse", "BooleanSwitch", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void IfTheElseFlatten<TItem>(Spread<bool> boolean, Spread<TItem> inputFalse, Spread<TItem> inputTrue, ref Spread<TItem> output) 
        {
            // The slice count comes from `SpreadUtilities.SpreadMax` over all three spreads. Each
            // index is then resolved by the indexers of `boolean`, `inputTrue` and `inputFalse`.
            var sliceCount = SpreadUtilities.SpreadMax(boolean, inputFalse, inputTrue);
            output.SliceCount = sliceCount;
            for (int i = 0; i < sliceCount; i++) 
            {
                // Picks per slice: a true flag takes the `inputTrue` slice and a false flag takes
                // the `inputFalse` slice at the same index.
                output[i] = boolean[i] ? inputTrue[i] : inputFalse[i];
            }
        }

        [Metadata("flt.library.collections.generic.getrange", "GetRange", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void GetRange<TItem>(Spread<TItem> input, int startOffset, int count, ref Spread<TItem> output) 
        {
            // Only an empty input short-circuits. Otherwise the output length is exactly `count`,
            // whatever the input length.
            if (input.SliceCount == 0) 
            {
                output.SliceCount = 0;
                return;
            }

            output.SliceCount = count;
            for (int i = 0; i < count; i++) 
            {
                // Reads consecutive slices from `startOffset`: start 2 with count 3 reads input
                // slices 2, 3 and 4.
                output[i] = input[i + startOffset];
            }
        }

        [Metadata("flt.library.collections.generic.hold", "Hold", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator, FlowControl("Apply", true)]
        public static void Hold<TItem>(Spread<TItem> input, ref Spread<TItem> output) 
        {
            // Copies the input into the output through `AssignFrom`.
            output.AssignFrom(input);
        }

        [Metadata("flt.library.collections.generic.setelements", "SetElements", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SetElements<TItem>(Spread<TItem> input, Spread<int> writeIndices, Spread<TItem> values, ref Spread<TItem> output) 
        {
            // Starts from a full copy of the input so unwritten slots keep their original values;
            // an empty input returns before any writes.
            output.SliceCount = input.SliceCount;
            if (output.SliceCount == 0) return;

            var outBuffer = output.Buffer;
            var inputBuffer = input.Buffer;
            
            for (int i = 0; i < input.SliceCount; i++) 
            {
                outBuffer[i] = inputBuffer[i];
            }
            
            // Writes happen in index order, so when an index repeats, the later value wins. For
            // input [a,b,c], indices [2,2] and values [x,y] the result is [a,b,y].
            var count = SpreadUtilities.SpreadMax(writeIndices, values);
            for (int i = 0; i < count; i++) 
            {
                output[writeIndices[i]] = values[i];
            }
        }

        [Metadata("flt.library.collections.generic.setelementsbool", "SetElementsIf", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SetElementsIf<TItem>(Spread<TItem> input, Spread<int> writeIndices, Spread<bool> apply, Spread<TItem> values, ref Spread<TItem> output) 
        {
            // Same copy-then-write scheme as `SetElements`.
            output.SliceCount = input.SliceCount;
            if (output.SliceCount == 0) return;

            var outBuffer = output.Buffer;
            var inputBuffer = input.Buffer;
            
            for (int i = 0; i < input.SliceCount; i++) 
            {
                outBuffer[i] = inputBuffer[i];
            }
            
            var count = SpreadUtilities.SpreadMax(writeIndices, apply, values);
            for (int i = 0; i < count; i++) 
            {
                // A write happens only where the matching apply flag is true; false entries leave
                // the copied input value in place.
                if (apply[i]) 
                {
                    output[writeIndices[i]] = values[i];
                }
            }
        }

        [Metadata("flt.library.collections.generic.square", "Square", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Square<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, ref Spread<TItem> outputX, ref Spread<TItem> outputY) 
        {
            // Same row-major Cartesian product as `ConnectAll`, with X in the outer loop and Y in
            // the inner loop.
            if (SpreadUtilities.SpreadMax(inputX, inputY) == 0) 
            {
                outputX.SliceCount = 0;
                outputY.SliceCount = 0;
                return;
            }

            outputX.SliceCount = inputX.SliceCount * inputY.SliceCount;
            outputY.SliceCount = inputX.SliceCount * inputY.SliceCount;
            
            int index = 0;
            for (int i = 0; i < inputX.SliceCount; i++) 
            {
                for (int j = 0; j < inputY.SliceCount; j++) 
                {
                    // For X [1,2] and Y [a,b] the outputs are X [1,1,2,2] and Y [a,b,a,b].
                    outputX[index] = inputX[i];
                    outputY[index] = inputY[j];
                    index++;
                }
            }
        }

        [Metadata("flt.library.collections.generic.squareinterleave", "Square", "Collections", SubCategory = "Generic.Interleaved", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Square<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, ref Spread<TItem> output) 
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY) == 0) 
            {
                output.SliceCount = 0;
                return;
            }

            // Each pair takes two consecutive slots, so the length is twice the product.
            output.SliceCount = inputX.SliceCount * inputY.SliceCount * 2;

            int index = 0;
            for (int i = 0; i < inputX.SliceCount; i++) 
            {
                for (int j = 0; j < inputY.SliceCount; j++) 
                {
                    // For X [1,2] and Y [a,b] the output is [1,a,1,b,2,a,2,b].
                    output[index++] = inputX[i];
                    output[index++] = inputY[j];
                }
            }
        }

        [Metadata("flt.library.collections.generic.cube", "Cube", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Cube<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, Spread<TItem> inputZ, ref Spread<TItem> outputX, ref Spread<TItem> outputY, ref Spread<TItem> outputZ) 
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY, inputZ) == 0) 
            {
                outputX.SliceCount = 0;
                outputY.SliceCount = 0;
                outputZ.SliceCount = 0;
                return;
            }

            // All three outputs share one length, the product of the three counts; an empty input
            // makes it zero.
            outputX.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;
            outputY.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;
            outputZ.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount;
            
            int index = 0;
            for (int i = 0; i < inputX.SliceCount; i++) 
            {
                for (int j = 0; j < inputY.SliceCount; j++) 
                {
                    // Z varies fastest and X slowest. With two slices in each input, index 0 is
                    // (x0,y0,z0), index 1 is (x0,y0,z1) and index 2 is (x0,y1,z0).
                    for (int k = 0; k < inputZ.SliceCount; k++) 
                    {
                        outputX[index] = inputX[i];
                        outputY[index] = inputY[j];
                        outputZ[index] = inputZ[k];
                        index++;
                    }
                }
            }
        }

        [Metadata("flt.library.collections.generic.cubeinterleave", "Cube", "Collections", SubCategory = "Generic.Interleaved", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void CubeInterleave<TItem>(Spread<TItem> inputX, Spread<TItem> inputY, Spread<TItem> inputZ, ref Spread<TItem> output) 
        {
            if (SpreadUtilities.SpreadMax(inputX, inputY, inputZ) == 0) 
            {
                output.SliceCount = 0;
                return;
            }

            // Each triple takes three consecutive slots, so 2×2×2 inputs give 24 output slices.
            output.SliceCount = inputX.SliceCount * inputY.SliceCount * inputZ.SliceCount * 3;
            
            int index = 0;
            for (int i = 0; i < inputX.SliceCount; i++) 
            {
                for (int j = 0; j < inputY.SliceCount; j++) 
                {
                    for (int k = 0; k < inputZ.SliceCount; k++) 
                    {
                        // Writes X, Y, Z of each combination back to back, in the same order as
                        // `Cube`.
                        output[index++] = inputX[i];
                        output[index++] = inputY[j];
                        output[index++] = inputZ[k];
                    }
                }
            }
        }
    
        [Metadata("flt.library.collections.matrix.join", "Join", "Matrix", SubCategory = "", Author = "devuser"), Operator]
        public static void JoinMatrix(Spread<float> input, ref Spread<Matrix> output) 
        {
            // Packs the input floats into matrices, 16 per matrix; the matrix count comes from
            // `MathUtils.iDivUp` over the slice count and 16.
            var count = MathUtils.iDivUp( input.SliceCount, 16 );
            output.SliceCount = count;
            
            var inBuffer = input.Buffer;
            var outBuffer = output.Buffer;
            
            int J = 0;
            for (int i = 0; i < count; i++) 
            {
                // A fresh `Matrix` is filled through SharpDX's linear indexer, so floats 0–3
                // become the first row, 4–7 the second, and so on.
                var mat = new Matrix();
                for (int j = 0; j < 16; j++) 
                {
                    // J runs on across matrices, so matrix i reads floats 16·i to 16·i+15.
                    mat[j] = (input[J++]);   
                }
                outBuffer[i] = mat;
            }
        }
    
        // Concat nspread from scalars
        [Metadata("flt.library.collections.generic.concatscalar", "ConcatScalar", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void ConcatScalar<TItem>(ref Spread<TItem> output, params TItem[] input) 
        {
            // Copies the scalar arguments into the output in argument order, for example (a,b,c)
            // gives [a,b,c].
            output.Set(input, input.Length);
        }
            
        // Concat spreads
        [Metadata("flt.library.collections.generic.concat", "Concat", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Concat<TItem>(ref Spread<TItem> output, ref Spread<int> outputCount, params Spread<TItem>[] input) 
        {
            // The first pass records each spread's length and totals them so the output is sized
            // once before copying.
            int count = 0;
            outputCount.SliceCount = input.Length;
            for (int s = 0; s < input.Length; s++) 
            {   
                // `outputCount` keeps each source length so the result can be split again. [a,b]
                // and [c] give [a,b,c] with counts [2,1].
                outputCount[s] = input[s].SliceCount;
                count += input[s].SliceCount;
            }
            output.SliceCount = count;
            
            int index = 0;
            for (int j = 0; j < input.Length; j++) 
            {
                int c = input[j].SliceCount;
                for (int i = 0; i < c; i++) 
                {
                    output[index++] = input[j][i];
                }
            }
        }

        [Metadata("flt.library.collections.generic.interleave", "Interleave", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Interleave<TItem>(ref Spread<TItem> output, params Spread<TItem>[] input) 
        {
            // The slice count comes from `SpreadUtilities.SpreadMax` over all inputs. The output
            // holds that many rounds, each with one slice from every input.
            var sliceCount = SpreadUtilities.SpreadMax(input);
            output.SliceCount = sliceCount * input.Length;
            
            int idx = 0;
            for (int s = 0; s < sliceCount; s++) 
            {
                for (int j = 0; j < input.Length; j++) 
                {
                    // Slice s of each input is written in turn, so [a,b] and [x,y] give [a,x,b,y].
                    output[idx++] = input[j][s];
                }
            }
        }

        // Flatten spread of spread
        [Metadata("flt.library.collections.generic.flatten", "Flatten", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void FlattenSpreadOfSpread<TItem>(Spread<Spread<TItem>> input, ref Spread<TItem> output, ref Spread<int> outputCount) 
        {
            // A null inner spread is counted as 0 but still gets its own entry in `outputCount`,
            // so counts stay aligned with the outer spread.
            int count = 0;
            outputCount.SliceCount = input.SliceCount;
            for (int i = 0; i < input.SliceCount; i++) 
            {
                var currentSpread = input[i];
                outputCount[i] = currentSpread == null ? 0 : currentSpread.SliceCount;
                count += outputCount[i];
            }
            // The output is sized from the totals of the first pass before the second pass copies.
            output.SliceCount = count;
            int index = 0;

            for (int j = 0; j < input.SliceCount; j++) 
            {
                // Null inner spreads are skipped here, consistent with their zero count above.
                if (input[j] != null) 
                {
                    int c = input[j].SliceCount;
                    for (int i = 0; i < c; i++) 
                    {
                        output[index++] = input[j][i];
                    }
                }
            }
        }
        
        [Metadata("flt.library.collections.generic.selectif", "Select", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void SelectBool<TItem>(Spread<TItem> input, Spread<bool> select, ref Spread<TItem> output, ref Spread<int> formerIndex) 
        {
            // Keeps the slices whose flag is true and records where each came from.
            var spreadMax = SpreadUtilities.SpreadMax(input, select);
            if (spreadMax == 0) 
            {
                output.SliceCount = 0;
                formerIndex.SliceCount = 0;
                return;
            }

            // Both outputs are sized to the worst case of every slice being selected, then trimmed
            // after the loop.
            output.SliceCount = spreadMax;
            formerIndex.SliceCount = spreadMax;
            int index = 0;
            for (int j = 0; j < spreadMax; j++) 
            {
                if (select[j]) 
                {
                    // Kept slices are packed to the front: input [a,b,c] with flags
                    // [true,false,true] gives [a,c] with former indices [0,2].
                    output[index] = input[j];
                    formerIndex[index] = j;
                    index++;
                }
            }
            output.SliceCount = index;
            formerIndex.SliceCount = index;
        }

        [Metadata("flt.library.collections.generic.repeat", "Repeat", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Select<TItem>(Spread<TItem> input, Spread<int> select, ref Spread<TItem> output, ref Spread<int> formerIndex) 
        {
            // Repeats each input slice as many times as its select count, recording the source
            // index of each copy.
            var spreadMax = SpreadUtilities.SpreadMax(input, select);
            if (spreadMax == 0) 
            {
                output.SliceCount = 0;
                formerIndex.SliceCount = 0;
                return;
            }

            int count = 0;
            for (int j = 0; j < spreadMax; j++) 
            {
                // Negative counts are clamped to zero here and in the copy loop, so both passes
                // agree on the total.
                count += Math.Max(0, select[j]);
            }
            
            output.SliceCount = count;
            formerIndex.SliceCount = count;
            int index = 0;
            for (int j = 0; j < spreadMax; j++) 
            {
                int runs = Math.Max(0, select[j]);
                for (int i = 0; i < runs; i++) 
                {
                    // Input [a,b,c] with counts [2,0,1] gives [a,a,c] with former indices [0,0,2].
                    output[index] = input[j];
                    formerIndex[index] = j;
                    index++;
                }
            }
        }

        [Metadata("flt.library.collections.generic.shiftabsolute", "Shift", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void ShiftAbsoluta<TItem>(Spread<TItem> input, int shift, ref Spread<TItem> output) 
        {
            if (input.SliceCount == 0) {
                output.SliceCount = 0;
                return;
            }

            // Output length matches the input. Slot i is read from `input[i + shift]`, so shift 1
            // puts `input[1]` in slot 0, and indices beyond either end are left to the spread's
            // indexer.
            output.SliceCount = input.SliceCount;
            var o = shift;
            for (int i = 0; i < input.SliceCount; i++) 
            {
                output[i] = input[i+o];
            }
        }

        [Metadata("flt.library.collections.generic.reverse", "Reverse", "Collections", SubCategory = "Generic", Author = "devuser", HeaderKey = "LambdaProcessor"), Operator]
        public static void Reverse<TItem>(Spread<TItem> input, ref Spread<TItem> output) 
        {
            output.SliceCount = input.SliceCount;
            // `end` walks down from the last slot while i walks up, so [a,b,c] becomes [c,b,a]. An
            // empty input gives an empty output without entering the loop.
            int end = input.SliceCount - 1;
            for (int i = 0; i < input.SliceCount; i++) 
            {
                output[i] = input[end];
                end--;
            }
        }
    }
}
