/*
 * Compresses and decompresses LZF blocks between byte arrays. Compress finds repeats through a
 * hash of each three-byte sequence. It emits a back reference for any repeat of at least three
 * bytes, and keeps other bytes as pending literals that FlushLiterals writes out in runs.
 * Decompress pins both arrays and hands them to DecompressUnsafe, which replays literal runs and
 * back references into the output. The hash table is instance state, so one instance must not
 * compress on two threads at once.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO.Compression
{
    /// <summary>
    /// LZF block compression. A control byte below 32 starts a run of that many plus one literal
    /// bytes; any other gives a back reference: length - 2 in its top 3 bits (7 means one more
    /// length byte follows) and offset - 1 in its low 5 bits and the next byte.
    /// The methods return the number of bytes written, or 0 when the output is too small.
    /// </summary>
    [ComVisible(false)]
    public sealed class LZF
    {
        /// <summary>
        /// The hash table has 2^14 = 16384 slots.
        /// </summary>
        private const int HashLog = 14;
        /// <summary>
        /// 32 literal bytes per run, written as control byte 31.
        /// </summary>
        private const int MaxLiteral = 1 << 5;
        /// <summary>
        /// Offsets up to 8191 fit the 13 bits formed by 5 control bits and one byte.
        /// </summary>
        private const int MaxOffset = 1 << 13;
        /// <summary>
        /// 264 = 7 + 255 + 2, the longest length that the extra length byte can express.
        /// </summary>
        private const int MaxReference = (1 << 8) + (1 << 3);

        private readonly int[] hashTable = new int[1 << HashLog];

        public int Compress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            // Clearing the table to -1 on every call keeps matches from pointing into a previous
            // input.
            for (int i = 0; i < hashTable.Length; i++)
            {
                hashTable[i] = -1;
            }

            int inputIndex = 0;
            int outputIndex = 0;
            int literalCount = 0;

            // The hash reads three bytes, so the loop stops while fewer than three remain.
            while (inputIndex < inputLength - 2)
            {
                int hash = ((input[inputIndex] << 16) | (input[inputIndex + 1] << 8) | input[inputIndex + 2]);
                // Mixes the three bytes and masks the result to 14 bits. A slot remembers only the
                // latest position with that hash, so the match must be checked byte by byte below.
                hash = ((hash >> (24 - HashLog)) - hash * 5) & ((1 << HashLog) - 1);
                int reference = hashTable[hash];
                hashTable[hash] = inputIndex;

                // The offset is stored minus one: a match 300 bytes back gives offset 299.
                int offset = inputIndex - reference - 1;
                if (reference >= 0 && offset < MaxOffset
                    && input[reference] == input[inputIndex]
                    && input[reference + 1] == input[inputIndex + 1]
                    && input[reference + 2] == input[inputIndex + 2])
                {
                    // The match can run neither past the input end nor beyond MaxReference.
                    int maxLength = inputLength - inputIndex;
                    if (maxLength > MaxReference) maxLength = MaxReference;
                    int length = 3;
                    while (length < maxLength && input[reference + length] == input[inputIndex + length])
                    {
                        length++;
                    }

                    // Pending literals end at inputIndex and must be written before the reference.
                    // Three bytes is the longest reference encoding.
                    if (!FlushLiterals(input, inputIndex, literalCount, output, outputLength, ref outputIndex) || outputIndex + 3 > outputLength)
                    {
                        return 0;
                    }
                    literalCount = 0;

                    int encodedLength = length - 2;
                    if (encodedLength < 7)
                    {
                        // Length 5 with offset 300 gives encodedLength 3 and control byte 1 + (3
                        // << 5) = 97, followed by the byte 44 (300 & 255).
                        output[outputIndex++] = (byte)((offset >> 8) + (encodedLength << 5));
                    }
                    else
                    {
                        // Length 20 gives encodedLength 18, so the top bits are 7 and the extra
                        // byte is 11.
                        output[outputIndex++] = (byte)((offset >> 8) + (7 << 5));
                        output[outputIndex++] = (byte)(encodedLength - 7);
                    }
                    output[outputIndex++] = (byte)offset;
                    inputIndex += length;
                }
                else
                {
                    // The byte becomes a pending literal. Its position is implied by inputIndex,
                    // so nothing is copied yet.
                    inputIndex++;
                    // A full run of 32 is flushed at once because a control byte cannot express
                    // more.
                    if (++literalCount == MaxLiteral)
                    {
                        if (!FlushLiterals(input, inputIndex, literalCount, output, outputLength, ref outputIndex))
                        {
                            return 0;
                        }
                        literalCount = 0;
                    }
                }
            }

            // At most two tail bytes remain, because a match never passes inputLength. Added to
            // fewer than 32 pending literals, they make at most two runs.
            literalCount += inputLength - inputIndex;
            while (literalCount > 0)
            {
                int run = literalCount > MaxLiteral ? MaxLiteral : literalCount;
                // With 33 literals, the first run of 32 ends at inputLength - 1 and the second run
                // holds the last byte.
                if (!FlushLiterals(input, inputLength - literalCount + run, run, output, outputLength, ref outputIndex))
                {
                    return 0;
                }
                literalCount -= run;
            }

            // Empty input also returns 0, the same value as an output that is too small.
            return outputIndex;
        }

        /// <summary>
        /// Writes a control byte of count - 1 followed by the count bytes that end just before end.
        /// It fails without writing anything when they don't fit.
        /// </summary>
        private static bool FlushLiterals(byte[] input, int end, int count, byte[] output, int outputLength, ref int outputIndex)
        {
            if (count == 0)
            {
                return true;
            }
            if (outputIndex + 1 + count > outputLength)
            {
                return false;
            }
            output[outputIndex++] = (byte)(count - 1);
            for (int i = end - count; i < end; i++)
            {
                output[outputIndex++] = input[i];
            }
            return true;
        }

        public unsafe int Decompress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            // Pinning gives the pointers stable addresses for the length of the call.
            fixed (byte* inputPointer = input)
            fixed (byte* outputPointer = output)
            {
                return DecompressUnsafe(inputPointer, inputLength, outputPointer, outputLength);
            }
        }

        public unsafe int DecompressUnsafe(byte* input, int inputLength, byte* output, int outputLength)
        {
            int inputIndex = 0;
            int outputIndex = 0;

            while (inputIndex < inputLength)
            {
                int control = input[inputIndex++];

                // Control 0 to 31 means a literal run of control + 1 bytes.
                if (control < MaxLiteral)
                {
                    control++;
                    if (outputIndex + control > outputLength || inputIndex + control > inputLength)
                    {
                        return 0;
                    }
                    while (control-- > 0)
                    {
                        output[outputIndex++] = input[inputIndex++];
                    }
                }
                else
                {
                    // The top three bits hold length - 2, and 7 means an extra length byte
                    // follows.
                    int length = control >> 5;
                    if (length == 7)
                    {
                        length += input[inputIndex++];
                    }
                    // The low 5 control bits and the next byte form the 13-bit offset, and one
                    // more is subtracted. Control 97 followed by byte 44 points 301 bytes back.
                    int reference = outputIndex - ((control & 0x1f) << 8) - 1 - input[inputIndex++];
                    length += 2;
                    // Rejects writes past outputLength and references before the output start.
                    if (outputIndex + length > outputLength || reference < 0)
                    {
                        return 0;
                    }
                    // Copying byte by byte lets a reference overlap its own output. Distance 1
                    // with length 5 repeats the last byte five times.
                    while (length-- > 0)
                    {
                        output[outputIndex++] = output[reference++];
                    }
                }
            }

            // The number of decompressed bytes written to the output.
            return outputIndex;
        }
    }
}
