using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SharpDX;

namespace SeldaVik.Core.IO
{

    /// <summary>
    /// Abstract base class for all OSC packets.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class OSCPacket
    {
        /// <summary>
        /// Filled by pack(). BinaryData calls pack() on every read, so this never needs to be kept
        /// current in between.
        /// </summary>
        protected byte[] binaryData;
        protected string address;
        protected List<object> values;
        /// <summary>
        /// Must leave binaryData holding the complete encoded packet. It runs on every BinaryData
        /// read.
        /// </summary>
        protected abstract void pack();
        /// <summary>
        /// Appends a value to this packet.
        /// </summary>
        /// <param name="value">value of an OSCMessage or packet to append to this packet.</param>
        public abstract void Append(object value);
        public abstract bool IsBundle();

        public OSCPacket()
        {
            // Created here so that Values and subclasses never see a null list.
            values = new List<object>();
        }

        #region Static Methods
        /// <summary>
        /// Adds the bytes from an array to a list
        /// </summary>
        /// <param name="data">Target list</param>
        /// <param name="bytes">Array to add</param>
        protected static void addBytes(List<byte> data, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                data.Add(bytes[i]);
        }

        /// <summary>
        /// Pads a list with the appropriate number of zero valued bytes such that
        /// the length of list is a multiple of 4. Use this to pad OSC packet data.
        /// </summary>
        /// <param name="data">List to Pad</param>
        protected static void padNull(List<byte> data)
        {
            byte zero = (byte)('\0');
            // Count 5 adds 3 zero bytes and Count 8 adds 4. At least one zero byte is always
            // appended, which also serves as a string terminator.
            int numPaddingBytes = 4 - (data.Count % 4);
            for (int i = 0; i < numPaddingBytes; i++)
                data.Add(zero);
        }

        /// <summary>
        /// Swaps the order of the bytes in an array
        /// </summary>
        /// <param name="data">Array whose contents we want swapped</param>
        /// <returns>Swapped Array</returns>
        protected static byte[] swapEndian(byte[] data)
        {
            byte[] sData = new byte[data.Length];
            // Writes into a new array and leaves the input unchanged. Reversing {1,2,3,4} gives
            // {4,3,2,1}.
            for (int i = data.Length - 1, j = 0; i>=0; i--, j++)
            {
                sData[j] = data[i];
            }
            return sData;
        }

        /// <summary>
        /// Converts an int32 value into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packInt(int value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // OSC data is big-endian, so the bytes are swapped only on little-endian hosts. For
            // example, 1 packs as 00 00 00 01.
            if (BitConverter.IsLittleEndian)
                bytes = swapEndian(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts an int64 value into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packLong(long value)
        {

            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                bytes = swapEndian(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts a float32 value into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packFloat(float value)
        {

            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                bytes = swapEndian(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts a <see cref="SharpDX.Vector2"/> value into 8 bytes in Big-Endian order.
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packVector2(Vector2 value)
        {
            byte[] x = BitConverter.GetBytes(value.X);
            if (BitConverter.IsLittleEndian)
                x = swapEndian(x);

            byte[] y = BitConverter.GetBytes(value.Y);
            if (BitConverter.IsLittleEndian)
                y = swapEndian(y);

            byte[] result = new byte[8];
            // Each float is converted on its own first, then placed in order: X at bytes 0..3, Y
            // at 4..7.
            for (int i = 0; i < 4; ++i)
            {
                result[i] = x[i];
                result[i + 4] = y[i];
            }

            return result;
        }

        /// <summary>
        /// Converts a 3D vector of floats to a binary representation in Big-Endian order.
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packVector3(Vector3 value)
        {

            byte[] x = BitConverter.GetBytes(value.X);
            if (BitConverter.IsLittleEndian)
                x = swapEndian(x);

            byte[] y = BitConverter.GetBytes(value.Y);
            if (BitConverter.IsLittleEndian)
                y = swapEndian(y);

            byte[] z = BitConverter.GetBytes(value.Z);
            if (BitConverter.IsLittleEndian)
                z = swapEndian(z);

            // Same layout as packVector2, plus Z at bytes 8..11.
            byte[] result = new byte[12];
            for (int i = 0; i < 4; ++i)
            {
                result[i] = x[i];
                result[i + 4] = y[i];
                result[i + 8] = z[i];
            }

            return result;
        }

        /// <summary>
        /// Converts a float64 value into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed value</returns>
        protected static byte[] packDouble(double value)
        {

            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                bytes = swapEndian(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts a Guid into a binary representation
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed Value</returns>
        protected static byte[] packGuid(Guid value)
        {
            // No byte swap here. unpackGuid passes the same 16-byte layout back to the Guid
            // constructor, so the two round-trip.
            return value.ToByteArray();
        }

        /// <summary>
        /// Converts a <see cref="SharpDX.Color4"/> into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed Value</returns>
        protected static byte[] packColor4(Color4 value)
        {
            byte[] r = BitConverter.GetBytes(value.Red);
            if (BitConverter.IsLittleEndian)
                r = swapEndian(r);

            byte[] g = BitConverter.GetBytes(value.Green);
            if (BitConverter.IsLittleEndian)
                g = swapEndian(g);

            byte[] b = BitConverter.GetBytes(value.Blue);
            if (BitConverter.IsLittleEndian)
                b = swapEndian(b);

            byte[] a = BitConverter.GetBytes(value.Alpha);
            if (BitConverter.IsLittleEndian)
                a = swapEndian(a);

            // Order is red, green, blue, alpha at offsets 0, 4, 8, 12. This matches the read order
            // in unpackColor4.
            byte[] result = new byte[16];
            for (int i = 0; i < 4; ++i)
            {
                result[i] = r[i];
                result[i + 4] = g[i];
                result[i + 8] = b[i];
                result[i + 12] = a[i];
            }

            return result;
        }

        /// <summary>
        /// Converts a string into a binary representation in Big-Endian order
        /// </summary>
        /// <param name="value">Value to pack</param>
        /// <returns>Packed Value</returns>
        protected static byte[] packString(string value)
        {
            // Returns the raw UTF-8 bytes with no terminator and no padding.
            return Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Gets the encapsulated OSC packet bytes.
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
                // Re-encodes on every access, so a read always reflects the current Address and
                // Values.
                pack();
                return binaryData;
            }
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to an int32 in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked int value</returns>
        protected static int unpackInt(byte[] bytes, ref int start)
        {
            // Advances start by 4. An IndexOutOfRangeException is thrown if fewer than 4 bytes
            // remain.
            byte[] buffer = new byte[4];
            for (int i = 0; i < 4; i++) {
                buffer[i] = bytes[start];
                start++;
            }

            if (BitConverter.IsLittleEndian)
                buffer = swapEndian(buffer);

            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to an int64 in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked int value</returns>
        protected static long unpackLong(byte[] bytes, ref int start)
        {

            byte[] buffer = new byte[8];
            for (int i = 0; i < 8; i++) {
                buffer[i] = bytes[start];
                start++;
            }

            if (BitConverter.IsLittleEndian)
                buffer = swapEndian(buffer);

            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to a float in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked float value</returns>
        protected static float unpackFloat(byte[] bytes, ref int start)
        {

            byte[] buffer = new byte[4];
            for (int i = 0; i < 4; i++) {
                buffer[i] = bytes[start];
                start++;
            }

            if (BitConverter.IsLittleEndian)
                buffer = swapEndian(buffer);

            return BitConverter.ToSingle(buffer, 0);
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to a
        /// <see cref="SharpDX.Vector2"/> of floats in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked Vector2 value</returns>
        protected static Vector2 unpackVector2(byte[] bytes, ref int start)
        {
            // C# evaluates arguments left to right, so X is read before Y. The shared start offset
            // relies on that order.
            return new Vector2( //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start));
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to a
        /// <see cref="SharpDX.Vector3"/> of floats in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked Vector3 value</returns>
        protected static Vector3 unpackVector3(byte[] bytes, ref int start)
        {
            return new Vector3( //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start));
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to a <see cref="SharpDX.Color4"/>
        /// of floats in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked Color4 value</returns>
        protected static Color4 unpackColor4(byte[] bytes, ref int start)
        {
            // Reads red, green, blue, alpha in argument order, matching packColor4.
            return new Color4( //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start), //
                unpackFloat(bytes, ref start));
        }

        /// <summary>
        /// Converts an array of bytes starting a given index to a double in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked double value</returns>
        protected static double unpackDouble(byte[] bytes, ref int start)
        {

            byte[] buffer = new byte[8];
            for (int i = 0; i < 8; i++) {
                buffer[i] = bytes[start];
                start++;
            }

            if (BitConverter.IsLittleEndian)
                buffer = swapEndian(buffer);

            return BitConverter.ToDouble(buffer, 0);
        }

        /// <summary>
        /// Converts an array of bytes to an array of bytes of a blob
        /// in Big-Endian order
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked blob value</returns>
        protected static byte[] unpackBlob(byte[] bytes, ref int start)
        {
            int nBytes = unpackInt(bytes, ref start);
            // The length is checked before allocating, so a negative length or one running past
            // the array is rejected instead of copied.
            if (nBytes < 0 || nBytes > bytes.Length - start)
                throw new ArgumentOutOfRangeException("bytes", "Blob length exceeds the packet data.");
            byte[] buffer = new byte[nBytes];
            Array.Copy(bytes, start, buffer, 0, nBytes);
            start += nBytes;
            // Rounds up to the next 4-byte boundary: 13 becomes 16, and 16 stays 16.
            start = ((start + 3) / 4) * 4; // next multiple of 4
            return buffer;
        }

        /// <summary>
        /// Converts an array of bytes to a guid
        /// </summary>
        /// <param name="bytes">An array containing the bytes</param>
        /// <param name="start">Starting index in the array</param>
        /// <returns>Unpacked guid</returns>
        protected static Guid unpackGuid(byte[] bytes, ref int start)
        {
            byte[] buffer = new byte[16];
            // No bounds check here. Array.Copy throws if fewer than 16 bytes remain after start.
            Array.Copy(bytes, start, buffer, 0, 16);
            start += 16;
            return new Guid(buffer);
        }

        /// <summary>
        /// Reads a null terminated string from a byte array starting at a given index and reassigns the index
        /// to the position after the string
        /// </summary>
        /// <param name="bytes">byte array containing the string</param>
        /// <param name="start">IN: starting index in the byte array; OUT: index of byte array after the string</param>
        /// <returns>Unpacked string</returns>
        protected static string unpackString(byte[] bytes, ref int start)
        {
            int i = 0;
            int j = start;
            // Scans for the zero terminator. If none exists before the array ends, this throws
            // IndexOutOfRangeException.
            while (bytes[j] != '\0') { j++; i++; }
            string value = Encoding.UTF8.GetString(bytes, start, i);

            start = start + (i + 1); // skip over '\0'
            // From start 0, "abc" moves start to 4 and "abcd" moves it to 8, since the terminator
            // counts before rounding.
            start = ((start + 3) / 4) * 4; // next multiple of 4

            return value;
        }

        /// <summary>
        /// Unpacks an array of bytes into an OSCPacket; either an OSCMessage or an OSCBundle
        /// </summary>
        /// <param name="bytes">The unpacked packet</param>
        /// <returns>An OSCPacket; either an OSCMessage or an OSCBundle</returns>
        public static OSCPacket Unpack(byte[] bytes)
        {
            int Index = 0;
            // Treats the whole array as one packet.
            return Unpack(bytes, ref Index, bytes.Length);
        }

        /// <summary>
        /// Unpacks an array of bytes into an OSCPacket; either an OSCMessage or an OSCBundle
        /// </summary>
        /// <param name="bytes">The unpacked packet</param>
        /// <param name="count">Length of the packet</param>
        /// <returns>An OSCPacket; either an OSCMessage or an OSCBundle</returns>
        public static OSCPacket Unpack(byte[] bytes, int count)
        {
            int Index = 0;
            return Unpack(bytes, ref Index, count);
        }

        /// <summary>
        /// Unpacks an array, starting at the 'start' position, up to the
        /// <paramref name="end"/> index into an OSCPacket;
        /// either an OSCMessage or an OSCBundle.
        /// </summary>
        /// <param name="bytes">The unpacked packet</param>
        /// <param name="start">The index to start in the byte array</param>
        /// <param name="end">The index to end in the byte array</param>
        /// <returns>An OSCPacket; either an OSCMessage or an OSCBundle</returns>
        public static OSCPacket Unpack(byte[] bytes, ref int start, int end)
        {
            // A leading '#' marks an OSC bundle; anything else is read as a message. An empty
            // array throws here. The bundle receives a length, not an end index.
            if (bytes[start] == '#')
                return OSCBundle.Unpack(bytes, ref start, end - start);
            else
                return OSCMessage.Unpack(bytes, ref start);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the packet's destination address. This does not include
        /// any type information. If this packet is a bundle, the address is the
        /// address of a contained packet.
        /// </summary>
        public string Address
        {
            get
            {
                return this.address;
            }
            set
            {
                // Null is rejected; an empty string is accepted.
                if (value == null)
                    throw new ArgumentNullException("Address");
                this.address = value;
            }
        }

        /// <summary>
        /// Gets the packet's data as an array of objects
        /// </summary>
        public List<object> Values
        {
            get
            {
                // Returns the live list, so changes made through it alter this packet and its next
                // BinaryData.
                return this.values;
            }
        }
        #endregion

        #region Conversion methods
        /// <summary>
        /// Returns an OSCPacket represented as a Byte[]
        /// </summary>
        /// <returns>A byte[] containing the OSC packet</returns>
        public static explicit operator byte[](OSCPacket packet)
        {
            return packet.BinaryData;
        }

        /// <summary>
        /// Returns a Byte[] representation as an OSCPacket
        /// </summary>
        /// <returns>An OSCPacket</returns>
        public static explicit operator OSCPacket(byte[] binaryData)
        {
            // Same as Unpack(byte[]): the whole array is parsed as one packet.
            return OSCPacket.Unpack(binaryData);
        }
        #endregion
    }
}
