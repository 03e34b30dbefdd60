/*
 * Wraps a pair of delegates that turn one type into text and back. It exposes them both as typed
 * functions and through an untyped object interface, so a converter table can hold serializers for
 * many types. The constructor rejects null delegates, so both are always set.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Serialization
{
    [ComVisible(false)]
    public class StringSerializer<TType> : IUntypeSerializer
    {
        readonly Func<TType, string> serializeFunc;
        readonly Func<string, TType> deserializeFunc;

        public Type SerializeType
        {
            get { return typeof (TType); }
        }

        public StringSerializer(Func<TType, string> serializeFunc, Func<string, TType> deserializeFunc)
        {
            if (serializeFunc == null)
            {
                throw new ArgumentNullException("serializeFunc");
            }

            if (deserializeFunc == null)
            {
                throw new ArgumentNullException("deserializeFunc");
            }

            this.serializeFunc = serializeFunc;
            this.deserializeFunc = deserializeFunc;
        }

        public string Serialize(object source)
        {
            // The cast throws InvalidCastException when source is not a TType. A null source
            // throws NullReferenceException when TType is a value type.
            return serializeFunc((TType)source);
        }

        public object DeSerialize(string data)
        {
            // Value-type results are boxed on the way out.
            return deserializeFunc(data);
        }


        public Func<TType, string> SerializeFunction
        {
            get { return serializeFunc; }
        }

        public Func<string, TType> DeserializeFunction
        {
            get { return deserializeFunc; }
        }

    }
}
