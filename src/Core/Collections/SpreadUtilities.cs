/*
 * Helpers that resize, fill, copy, flatten, dispose and compare Spread<T> instances, plus
 * arithmetic for bin sizes, change checks and the common iteration count of several spreads. Most
 * resize helpers follow the same steps. They remember the old SliceCount and then set the new one,
 * which grows the buffer only when needed. They then fill only the newly exposed slots, so
 * existing slots keep their values. Writes go either through the wrapping indexer or straight into
 * Buffer. Direct Buffer writes must come after SliceCount is set, because growing can replace the
 * array. Every SpreadMax overload returns 0 as soon as any count is 0.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public static class ISpreadWriterExtensions
    {
        /// <summary>
        /// Flattens all readers into one spread and records each reader's count in binSizes; e.g.
        /// counts 2,0,3 give 5 slices and bins 2,0,3.
        /// </summary>
        public static void Flatten<T>(this IReadOnlyList<Spread<T>> readers, Spread<T> writer, Spread<int> binSizes)
        {
            // Sized first so that every binSizes[i] write below is in range; with no readers,
            // binSizes and the writer both end up with 0 slices.
            binSizes.SliceCount = readers.Count;

            // Despite its name, this sums all reader counts; the total sizes the writer exactly.
            var maxCount = 0;
            for (int i = 0; i < readers.Count; i++)
            {
                maxCount += readers[i].SliceCount;
                binSizes[i] = readers[i].SliceCount;
            }

            // The writer is sized before any copy, so each WriteTo below lands inside the live
            // range and no write wraps back to the start.
            writer.SliceCount = maxCount;
            var offset = 0;

            for (int i = 0; i < readers.Count; i++)
            {
                // With counts 2,0,3, reader 0 fills slots 0-1, reader 1 writes nothing and reader
                // 2 fills slots 2-4, because offset advances by the recorded bin size.
                readers[i].WriteTo(writer, offset);
                offset += binSizes[i];
            }
        }
    }

    [ComVisible(false)]
    public static class SpreadExtensions
    {
        public static void CopyTo<T>(this Spread<T> source, Spread<T> destination)
        {
            // Setting the count first grows the destination buffer when needed, so the raw array
            // loop below stays in bounds.
            destination.SliceCount = source.SliceCount;
            // Read only after the resize, because Array.Resize may have replaced the destination
            // array.
            var destinationBuffer = destination.Buffer;
            var sourceBuffer = source.Buffer;
            // Copies between the raw arrays without wrapping; for example, a source of 3 slices
            // leaves the destination with count 3, whatever its count was before.
            for (int i = 0; i < source.SliceCount; i++)
            {
                destinationBuffer[i] = sourceBuffer[i];
            }
        }

        /// <summary>
        /// Writes through the wrapping indexer, so an offset past the destination count wraps to
        /// the start.
        /// </summary>
        public static void WriteTo<T>(this Spread<T> source, Spread<T> destination, int WriteOffset)
        {
            for (int i = 0; i < source.SliceCount; i++)
            {
                // The destination index wraps: with destination count 4, offset 3 and source count
                // 3, the writes go to slots 3, 0 and 1.
                destination[i + WriteOffset] = source[i];
            }
        }

        /// <summary>
        /// Calls Dispose on all value and set the spread to default.
        /// </summary>
        public static void DisposeAll<T>(this Spread<T> writer)
            where T : IDisposable
        {
            // Each slot is reset to default after disposal; a null item throws here, unlike
            // SafeDisposeAll.
            for (int i = 0; i < writer.SliceCount; i++)
            {
                // i stays below SliceCount, so the wrapping indexer maps each i to the same slot.
                var obj = writer[i];
                obj.Dispose();
                writer[i] = default(T);
            }
        }

        public static void SafeDisposeAll<T>(this Spread<T> writer)
            where T : IDisposable
        {
            for (int i = 0; i < writer.SliceCount; i++)
            {
                // object.Equals boxes the item, so a value-type T is never skipped here; only null
                // references are.
                if (object.Equals(writer[i], null))
                {
                    continue;
                }

                var obj = writer[i];
                obj.Dispose();
                // Clears the slot so the spread no longer holds the disposed object.
                writer[i] = default(T);
            }
        }

        public static void Set<T>(this Spread<T> writer, T value)
        {
            // Writes go straight into Buffer and only up to SliceCount; slots past the count keep
            // their old values.
            for (int i = 0; i < writer.SliceCount; i++)
            {
                writer.Buffer[i] = value;
            }
        }

        /// <summary>
        /// Growing by one may reallocate the buffer, so Buffer is read only after the count
        /// changes.
        /// </summary>
        public static void Add<T>(this Spread<T> writer, T value)
        {
            // For example, from count 3 the count becomes 4 and the value lands at index 3.
            writer.SliceCount++;
            writer.Buffer[writer.SliceCount - 1] = value;
        }

        /// <summary>
        /// New slots get defaultValue; existing slots and any shrink keep their values untouched.
        /// </summary>
        public static void ResizeAndAppendDefault<T>(this Spread<T> writer, int newSize, T defaultValue)
        {
            if (newSize > writer.SliceCount)
            {
                // blockStart is the first slot that was not live before the resize.
                var blockStart = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = blockStart; i < writer.SliceCount; i++)
                {
                    // This also overwrites slots that still hold old values from an earlier
                    // shrink, because the setter never trims the array.
                    writer[i] = defaultValue;
                }
            }
            else
            {
                // On a shrink, the dropped tail stays in the buffer and reappears on a later grow
                // unless the caller refills it.
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// When growing, existing slices are updated before new ones are created; when shrinking,
        /// only the slices that remain are updated.
        /// </summary>
        public static void UpdateOrAppend<T>(this Spread<T> writer, int newSize, Func<int, T> createFunc, Action<int, T> updateAction)
        {
            if (newSize > writer.SliceCount)
            {
                // The update runs on the old count before the resize, so updateAction never sees
                // the items created below.
                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i, writer[i]);
                }

                var blockStart = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = blockStart; i < writer.SliceCount; i++)
                {
                    // createFunc receives the slot index; growing from 2 to 5 calls it with 2, 3
                    // and 4.
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                // Items past newSize are dropped without any callback.
                writer.SliceCount = newSize;

                for (int i = 0; i < writer.SliceCount; i++)
                {
                    updateAction(i, writer[i]);
                }
            }
        }

        /// <summary>
        /// Each new slot gets its own value from createFunc(index); growing from 1 to 3 calls
        /// createFunc(1) and createFunc(2), and a shrink calls nothing.
        /// </summary>
        public static void ResizeAndAppend<T>(this Spread<T> writer, int newSize, Func<int, T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var blockStart = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = blockStart; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc(i);
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// createFunc is called once per new slot, so a factory that returns fresh objects gives
        /// each slot its own instance.
        /// </summary>
        public static void ResizeAndAppend<T>(this Spread<T> writer, int newSize, Func<T> createFunc)
        {
            if (newSize > writer.SliceCount)
            {
                var blockStart = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = blockStart; i < writer.SliceCount; i++)
                {
                    writer[i] = createFunc();
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        /// <summary>
        /// Each new slot gets a fresh T from the parameterless constructor; existing slots are
        /// kept, and a shrink creates nothing.
        /// </summary>
        public static void ResizeWithNew<T>(this Spread<T> writer, int newSize)
            where T : new()
        {
            if (newSize > writer.SliceCount)
            {
                var blockStart = writer.SliceCount;
                writer.SliceCount = newSize;
                for (int i = blockStart; i < writer.SliceCount; i++)
                {
                    writer[i] = new T();
                }
            }
            else
            {
                writer.SliceCount = newSize;
            }
        }

        public static void AssignFrom<T>(this Spread<T> writer, IReadOnlyList<T> source)
        {
            // Sizing to source.Count keeps every write below in range, so no write wraps.
            // Spread.Clone uses this overload, so a clone holds only the live slices and its
            // capacity equals that count.
            writer.SliceCount = source.Count;
            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }

        public static void AssignFromList<T>(this Spread<T> writer, IList<T> source)
        {
            // Same steps as AssignFrom, for sources typed as IList<T>, which does not derive from
            // IReadOnlyList<T>.
            writer.SliceCount = source.Count;
            for (int i = 0; i < source.Count; i++)
            {
                writer[i] = source[i];
            }
        }

        /// <summary>
        /// Copies raw bytes straight into the buffer, so T must be blittable and nativeData must
        /// hold at least elementCount elements.
        /// </summary>
        public static void AssignFrom<T>(this Spread<T> writer, IntPtr nativeData, int elementCount)
            where T : struct
        {
            // Setting the count first ensures the buffer holds at least elementCount elements
            // before raw bytes are copied in.
            writer.SliceCount = elementCount;

            if (elementCount > 0)
            {
                // Byte count is elements times the struct size, e.g. 10 elements of 16 bytes copy
                // 160 bytes.
                int sizeToCopy = elementCount * SharpDX.Utilities.SizeOf<T>();
                // Wraps the managed buffer so that its address can serve as the copy target; the
                // stream is disposed right after the copy.
                var dataStream = SharpDX.DataStream.Create(writer.Buffer, true, true);
                SharpDX.Utilities.CopyMemory(dataStream.DataPointer, nativeData, sizeToCopy);
                dataStream.Dispose();
            }
        }
    }

    [ComVisible(false)]
    public static class SpreadUtilities
    {
        /// <summary>
        /// A negative bin size means a number of bins: e.g. 10 slices with -3 give bins of 4; a
        /// zero slice count always gives 0.
        /// </summary>
        public static int NormalizeBinSize(int sliceCount, int binSize)
        {
            // Checked first, so empty input gives 0 whatever binSize says.
            if (sliceCount == 0)
            {
                return 0;
            }
            else
            {
                if (binSize < 0)
                {
                    // For example, 10 slices with -4 ask for 4 bins, and DivByBinSize(10, 4) gives
                    // 3 slices per bin.
                    return DivByBinSize(sliceCount, Math.Abs(binSize));
                }
                // Zero and positive sizes pass through unchanged.
                return binSize;
            }
        }

        /// <summary>
        /// Rounds up, e.g. 10 and 3 give 4; a bin size of zero or less is returned unchanged.
        /// </summary>
        public static int DivByBinSize(int sliceCount, int binSize)
        {
            if (binSize > 0)
            {
                int remain = 0;
                // DivRem gives the quotient and the remainder in one call: 10 and 3 give 3 with
                // remainder 1, which is then bumped to 4.
                int result = System.Math.DivRem(sliceCount, binSize, out remain);
                if (remain > 0)
                {
                    result++;
                }
                return result;
            }
            return binSize;
        }

        public static bool AnyChanged(params IChangedChecker[] inputs)
        {
            // Returns at the first changed input; an empty argument list gives false.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i].IsChanged)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool AllChanged(params IChangedChecker[] inputs)
        {
            // Returns at the first unchanged input; with no inputs it gives true, so AllChanged
            // and NoneChanged are both true for an empty list.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (!inputs[i].IsChanged)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool NoneChanged(params IChangedChecker[] inputs)
        {
            return !AnyChanged(inputs);
        }

        /// <summary>
        /// Integer divide operation that rounds up, e.g. iDivUp(18, 16) = 2
        /// </summary>
        public static int iDivUp(int value, int vectorSize)
        {
            var roundUp = vectorSize - 1;
            // Adding vectorSize - 1 before the truncating division rounds up for non-negative
            // values: (18 + 15) / 16 = 2, while (16 + 15) / 16 = 1.
            return (value + roundUp) / vectorSize;
        }

        /// <summary>
        /// Compares only live slices; a null pair counts as equal, and non-null slices use Equals.
        /// </summary>
        public static bool CompareValue<T>(Spread<T> spread1, Spread<T> spread2)
        {
            // Covers passing the same instance twice and two nulls.
            if (ReferenceEquals(spread1, spread2))
            {
                return true;
            }

            if (spread1 is null || spread2 is null)
            {
                return false;
            }

            // Differing counts fail fast; slots past SliceCount are never read, so they cannot
            // affect the result.
            if (spread1.SliceCount != spread2.SliceCount)
            {
                return false;
            }

            for (int i = 0; i < spread1.SliceCount; i++)
            {
                // if object is null we have to do a null check here or we get null reference exceptions otherwise.
                if (spread1[i] is null && spread2[i] is null)
                {
                    continue;
                }
                else if (spread1[i] is null && spread2[i] is not null)
                {
                    return false;
                }
                else if (spread1[i] is not null && spread2[i] is null)
                {
                    return false;
                }
                // Reached only when both items are non-null; equality is decided by the Equals of
                // spread1's item.
                if (!spread1[i].Equals(spread2[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike DisposeAll and SafeDisposeAll, this leaves the disposed items in their slots, so
        /// the spread still references them afterwards.
        /// </summary>
        public static void DisposeAllSpreadItems<T>(this Spread<T> spread) where T : IDisposable
        {
            for (int i = 0; i < spread.SliceCount; i++)
            {
                T item = spread[i];
                if (item is null)
                {
                    continue;
                }

                item.Dispose();
            }
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2)
        {
            // The fixed-arity overloads pass the counts to the matching int overloads, so no array
            // is built.
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3, ISliceCount reader4)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount, reader4.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3, ISliceCount reader4, ISliceCount reader5)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount, reader4.SliceCount, reader5.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3, ISliceCount reader4, ISliceCount reader5, ISliceCount reader6)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount, reader4.SliceCount, reader5.SliceCount, reader6.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3, ISliceCount reader4, ISliceCount reader5, ISliceCount reader6, ISliceCount reader7)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount, reader4.SliceCount, reader5.SliceCount, reader6.SliceCount, reader7.SliceCount);
        }

        public static int SpreadMax(ISliceCount reader1, ISliceCount reader2, ISliceCount reader3, ISliceCount reader4, ISliceCount reader5, ISliceCount reader6, ISliceCount reader7, ISliceCount reader8)
        {
            return SpreadUtilities.SpreadMax(reader1.SliceCount, reader2.SliceCount, reader3.SliceCount, reader4.SliceCount, reader5.SliceCount, reader6.SliceCount, reader7.SliceCount, reader8.SliceCount);
        }

        /// <summary>
        /// Any zero count wins and gives 0, since an empty input yields an empty result; no readers
        /// at all gives 1.
        /// </summary>
        public static int SpreadMax(ISliceCount[] readers)
        {
            if (readers.Length == 0)
            {
                return 1;
            }

            // Starting at int.MinValue makes the first nonzero count the running maximum.
            var max = int.MinValue;
            // if we can find a zero spread we return here.
            // this saves the computational hassle visiting the rest.
            for (int i = 0; i < readers.Length; i++)
            {
                if (readers[i].SliceCount == 0)
                {
                    return 0;
                }

                max = Math.Max(max, readers[i].SliceCount);
            }

            return max;
        }

        public static int SpreadMax(int[] counts, int startOffset, int count)
        {
            // Only the count entries starting at startOffset are read; for example, startOffset 2
            // and count 3 check counts[2] through counts[4].
            if (count == 0)
            {
                return 1;
            }

            var max = int.MinValue;

            // if we can find a zero spread we return here.
            // this saves the computational hassle visiting the rest.
            for (int i = startOffset; i < count+startOffset; i++)
            {
                // Same rule as the ISliceCount array overload: one empty input makes the result 0.
                if (counts[i] == 0)
                {
                    return 0;
                }

                max = Math.Max(max, counts[i]);
            }

            return max;
        }

        /// <summary>
        /// Zero wins over any larger count, matching the array overloads.
        /// </summary>
        public static int SpreadMax(int i1, int i2)
        {
            if (i1 == 0 || i2 == 0) return 0;

            return i1 > i2 ? i1 : i2;
        }

        public static int SpreadMax(int i1, int i2, int i3)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0) return 0;

            // Nested choice of the largest value; for example, 4, 9, 6 takes the second branch and
            // returns 9.
            return i1 > i2 ? (i1 > i3 ? i1 : i3) : (i2 > i3 ? i2 : i3);
        }

        public static int SpreadMax(int i1, int i2, int i3, int i4)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0) return 0;

            // Pairwise reduction: 3, 7, 5, 2 give 7 and 5, then 7.
            i1 = i1 > i2 ? i1 : i2;
            i3 = i3 > i4 ? i3 : i4;
            return i1 > i3 ? i1 : i3;
        }
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0) return 0;

            i1 = i1 > i2 ? i1 : i2;
            i3 = i3 > i4 ? i3 : i4;
            // i3 now holds the largest of i3, i4 and i5, so a single compare with i1 finishes.
            i3 = i3 > i5 ? i3 : i5;
            return i1 > i3 ? i1 : i3;
        }

        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0) return 0;

            i1 = i1 > i2 ? i1 : i2;
            i3 = i3 > i4 ? i3 : i4;
            i5 = i5 > i6 ? i5 : i6;
            i1 = i1 > i3 ? i1 : i3;
            return i1 > i5 ? i1 : i5;
        }
        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6, int i7)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0 || i7 == 0)
                return 0;

            // After the pairs are folded, i1 holds the largest of i1 through i4 and i7, and the
            // last compare brings in the i5/i6 pair.
            i1 = i1 > i2 ? i1 : i2;
            i3 = i3 > i4 ? i3 : i4;
            i5 = i5 > i6 ? i5 : i6;
            i1 = i1 > i3 ? i1 : i3;
            i1 = i1 > i7 ? i1 : i7;
            return i1 > i5 ? i1 : i5;
        }

        public static int SpreadMax(int i1, int i2, int i3, int i4, int i5, int i6, int i7, int i8)
        {
            if (i1 == 0 || i2 == 0 || i3 == 0 || i4 == 0 || i5 == 0 || i6 == 0 || i7 == 0 || i8 == 0)
                return 0;

            // Two rounds of pairwise reduction: 1,8,2,6,5,3,4,9 give 8,6,5,9, then 8,9, then 9.
            i1 = i1 > i2 ? i1 : i2;
            i3 = i3 > i4 ? i3 : i4;
            i5 = i5 > i6 ? i5 : i6;
            i7 = i7 > i8 ? i7 : i8;
            i1 = i1 > i3 ? i1 : i3;
            i5 = i5 > i7 ? i5 : i7;
            return i1 > i5 ? i1 : i5;
        }
    }
}
