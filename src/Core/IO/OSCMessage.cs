/*
 * Builds and parses OSC messages made of an address, a type-tag string that starts with a comma
 * and gains one character per argument, and the arguments themselves. Append checks a value's type
 * and records its tag. pack writes the address, the tag string and each value by its runtime type.
 * Unpack reverses this by walking the tag characters and reading one value per tag from the
 * buffer. Besides int, float, string and blob it defines tags for longs, doubles, SharpDX vectors
 * and colours, and GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SeldaVik.Core.IO
{
    public class OSCMessage : OSCPacket
    {
        // taggable types
        public const char INTEGER = 'i';
        public const char FLOAT = 'f';
        public const char LONG = 'h';
        public const char DOUBLE = 'd';
        public const char STRING = 's';
        public const char SYMBOL = 'S';
        public const char BLOB = 'b';
        public const char VECTOR2 = '2';
        public const char VECTOR3 = '3';
        public const char GUID = 'g';
        public const char COLOR = 'c';
        /// <summary>
        /// Starts as ","; AppendTag adds one character per appended value, so its length is the
        /// value count plus one.
        /// </summary>
        string typeTag; //The type tag string

        public OSCMessage(string address)
        {
            typeTag = ",";
            Address = address;
        }

        public OSCMessage(string address, params object[] initialValues)
        {
            typeTag = ",";
            Address = address;
            for (int i = 0; i < initialValues.Length; i++)
            {
                Append(initialValues[i]);
            }
        }

        protected override void pack()
        {
            List<byte> packet = new List<byte>();
            addBytes(packet, packString(address));
            padNull(packet);

            addBytes(packet, packString(typeTag));
            padNull(packet);

            // The switch is on each value's runtime type, so the values are written in the same
            // order as the tags that Append built.
            foreach (object v in values)
            {
                switch (v)
                {
                    case int i: addBytes(packet, packInt(i)); break;
                    case long l: addBytes(packet, packLong(l)); break;
                    case float f: addBytes(packet, packFloat(f)); break;
                    case SharpDX.Vector2 v2: addBytes(packet, packVector2(v2)); break;
                    case SharpDX.Vector3 v3: addBytes(packet, packVector3(v3)); break;
                    case double dbl: addBytes(packet, packDouble(dbl)); break;
                    case Guid guid: addBytes(packet, packGuid(guid)); break;
                    case SharpDX.Color4 color4: addBytes(packet, packColor4(color4)); break;
                    case string s: addBytes(packet, packString(s)); padNull(packet); break;
                    // A blob is written as its length, then its bytes, then zero bytes until the
                    // whole packet is a multiple of four: a 5-byte blob after 16 bytes makes 25,
                    // and three zeros bring it to 28.
                    case byte[] b:
                        addBytes(packet, packInt(b.Length));
                        addBytes(packet, b);
                        while (packet.Count % 4 != 0) packet.Add(0);
                        break;
                }
            }

            binaryData = packet.ToArray();
        }

        /// <summary>
        /// Unboxes directly, so T must be the stored type: an int argument read with As&lt;long&gt;
        /// throws InvalidCastException.
        /// </summary>
        public T As<T>(int index)
        {
            return (T)values[index];
        }

        public new static OSCMessage Unpack(byte[] bytes, ref int start)
        {
            OSCMessage m = new OSCMessage(unpackString(bytes, ref start));
            // start is passed by ref through every read, so each value is decoded where the
            // previous one ended.
            char[] tags = unpackString(bytes, ref start).ToCharArray();


            for (int i = 0; i < tags.Length; i++)
            {
                char c = tags[i];
                switch (c)
                {
                    // The leading comma carries no value, and tags not listed here are skipped
                    // without reading any bytes.
                    case ',':
                        break;
                    case INTEGER:
                        m.Append(unpackInt(bytes, ref start));
                        break;
                    case LONG:
                        m.Append(unpackLong(bytes, ref start));
                        break;
                    case DOUBLE:
                        m.Append(unpackDouble(bytes, ref start));
                        break;
                    case FLOAT:
                        m.Append(unpackFloat(bytes, ref start));
                        break;
                    case VECTOR2:
                        m.Append(unpackVector2(bytes, ref start));
                        break;
                    case VECTOR3:
                        m.Append(unpackVector3(bytes, ref start));
                        break;
                    case COLOR:
                        m.Append(unpackColor4(bytes, ref start));
                        break;
                    case GUID:
                        m.Append(unpackGuid(bytes, ref start));
                        break;
                    case STRING:
                    // Symbols are stored as plain strings, so a re-packed message tags them 's'.
                    case SYMBOL:
                        m.Append(unpackString(bytes, ref start));
                        break;
                    case BLOB:
                        m.Append(unpackBlob(bytes, ref start));
                        break;
                }
            }

            return m;
        }

        public override void Append(object value)
        {
            // The checks run in a fixed order and the first match picks the tag; a type outside
            // this list throws NotSupportedException, and a null value reaches value.GetType() and
            // throws NullReferenceException.
            if (value is int)
                AppendTag(INTEGER);
            else if (value is long)
                AppendTag(LONG);
            else if (value is float)
                AppendTag(FLOAT);
            else if (value is double)
                AppendTag(DOUBLE);
            else if (value is string)
                AppendTag(STRING);
            else if (value is byte[])
                AppendTag(BLOB);
            else if (value is Guid)
                AppendTag(GUID);
            else if (value is SharpDX.Vector2)
                AppendTag(VECTOR2);
            else if (value is SharpDX.Vector3)
                AppendTag(VECTOR3);
            else if (value is SharpDX.Color4)
                AppendTag(COLOR);
            else
                throw new NotSupportedException(string.Format("Objects of type {0} are not part of OSC specification", value.GetType()));
            values.Add(value);
        }
        void AppendTag(char type) { typeTag += type; }
        /// <summary>
        /// For example, Append(1), Append(2f) and Append("x") yield ",ifs".
        /// </summary>
        public string TypeTag
        {
            get
            {
                return typeTag;
            }
        }
        public override bool IsBundle()
        {
            return false;
        }

        /// <summary>
        /// Joins the address and each value's ToString with trailing spaces, e.g. "/fader 1 0.5 ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Address + " ");
            for (int i = 0; i < values.Count; ++i)
            {
                sb.Append(values[i] + " ");
            }
            return sb.ToString();
        }
    }
}
