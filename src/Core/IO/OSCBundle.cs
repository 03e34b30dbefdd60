/*
 * Models an OSC bundle: the "#bundle" address, an eight-byte time tag and a sequence of nested
 * packets. pack serialises each child's BinaryData behind a four-byte size, and Unpack reads that
 * layout back, calling OSCPacket.Unpack for each element.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.IO
{
    public class OSCBundle : OSCPacket
    {
        protected const string BUNDLE = "#bundle";

        private Int64 timestamp;

        public OSCBundle(Int64 ts)
        {
            Address = BUNDLE;
            timestamp = ts;
        }

        public OSCBundle()
        {
            Address = BUNDLE;
            timestamp = 0;
        }

        protected override void pack()
        {
            List<byte> packet = new List<byte>();
            addBytes(packet, packString(Address));
            padNull(packet);
            // The time tag written here is the constant zero.
            addBytes(packet, packLong(0));

            foreach (var v in Values)
            {
                var p = v as OSCPacket;
                if (p != null)
                {
                    byte[] data = p.BinaryData;
                    addBytes(packet, packInt(data.Length));
                    addBytes(packet, data);
                }
            }
            binaryData = packet.ToArray();
        }

        public new static OSCBundle Unpack(byte[] bytes, ref int start, int length)
        {
            int end = start + length;
            // A negative length, an overflowing sum or an end past the array clamps end to the
            // array length; e.g. 100 bytes, start 10 and length 200 give end 100.
            if (length < 0 || end < start || end > bytes.Length)
                end = bytes.Length;

            if (!unpackString(bytes, ref start).Equals(BUNDLE))
                return null;

            OSCBundle ret = new OSCBundle(unpackLong(bytes, ref start));
            while (start < end)
            {
                // Stops on a truncated size field, or on a size that is negative or exceeds what
                // remains, and keeps the elements already read.
                if (end - start < 4)
                    break;
                int len = unpackInt(bytes, ref start);
                if (len < 0 || len > end - start)
                    break;
                int packetEnd = start + len;
                ret.Append(OSCPacket.Unpack(bytes, ref start, packetEnd));
            }
            return ret;
        }

        public override void Append(object value)
        {
            if (value is OSCPacket)
                values.Add(value);
        }

        public override bool IsBundle() { return true; }
    }
}
