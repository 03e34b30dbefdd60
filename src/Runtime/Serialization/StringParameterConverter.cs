/*
 * Converts parameter values to and from strings by looking up a serializer in a table keyed by
 * exact type. The table is filled once in the constructor. Serialize and Deserialize handle a few
 * cases before the lookup. Enums go by their name. Spreads, and arrays without their own entry,
 * are reduced to a single element and rebuilt as one-item collections. GetSerializer and
 * GetDeserializer bind a typed delegate to one node parameter, so repeated reads and writes skip
 * the type dispatch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SharpDX;
// ReSharper disable UnusedMember.Global

namespace SeldaVik.Runtime.Serialization
{
    [ComVisible(false)]
    public class StringParameterConverter
    {
        /// <summary>
        /// Keyed by exact runtime type. The indexer lookups below throw KeyNotFoundException for
        /// any type not added here, including subclasses of registered types.
        /// </summary>
        readonly Dictionary<Type, IUntypeSerializer> serializers = new Dictionary<Type, IUntypeSerializer>();

        public StringParameterConverter()
        {
            // Dictionary.Add throws on a duplicate key, so registering a type twice fails at
            // construction.
            serializers.Add(typeof(int), NativeSerializers.IntToString());
            serializers.Add(typeof(uint), NativeSerializers.UIntToString());
            serializers.Add(typeof(float), NativeSerializers.FloatToString());
            serializers.Add(typeof(double), NativeSerializers.DoubleToString());
            serializers.Add(typeof(byte), NativeSerializers.ByteToString());
            serializers.Add(typeof(string), NativeSerializers.StringToString());
            serializers.Add(typeof(short), NativeSerializers.ShortToString());
            serializers.Add(typeof(bool), NativeSerializers.BoolToString());
            serializers.Add(typeof(Guid), NativeSerializers.GuidToString());

            serializers.Add(typeof(Vector2), VectorSerializers.Vector2ToString());
            serializers.Add(typeof(Vector3), VectorSerializers.Vector3ToString());
            serializers.Add(typeof(Vector4), VectorSerializers.Vector4ToString());

            serializers.Add(typeof(Color4), VectorSerializers.Color4ToString());

            serializers.Add(typeof(RectangleF), VectorSerializers.RectangleFToString());
            serializers.Add(typeof(Rectangle), VectorSerializers.RectangleToString());

            // Because float[] and double[] have entries, they are written as full ";" lists, while
            // other arrays fall to the single-element path.
            serializers.Add(typeof(float[]), NativeSerializers.FloatArrayToString());
            serializers.Add(typeof(double[]), NativeSerializers.DoubleArrayToString());
        }

        public bool CanSerialize(Type type)
        {
            // Arrays are checked by element type before the table, so float[] answers through
            // float. Nested types recurse, so int[][] resolves through int[] to int.
            if (type.IsArray)
            {
                return CanSerialize(type.GetElementType());
            }
            else if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                return CanSerialize(type.GetGenericArguments()[0]);
            }

            if (!serializers.ContainsKey(type))
                return type.IsEnum;
            
            return true;
        }

        public string Serialize(object obj)
        {
            // A null value becomes the empty string.
            if (obj == null)
            {
                return string.Empty;
            }

            var type = obj.GetType();

            // Only the first item of a Spread, or of an array without a table entry, is written;
            // an empty collection writes as an empty string.
            if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                var enumerator = ((System.Collections.IEnumerable)obj).GetEnumerator();
                if (!enumerator.MoveNext())
                    return string.Empty;
                return Serialize(enumerator.Current);
            }
            else if (type.IsArray && !serializers.ContainsKey(type))
            {
                var enumerator = ((System.Collections.IEnumerable)obj).GetEnumerator();
                if (!enumerator.MoveNext())
                    return string.Empty;
                return Serialize(enumerator.Current);
            }
            else if (type.IsEnum)
            {
                // Writes the member name. A flags combination writes a comma-separated list, which
                // Enum.Parse in Deserialize accepts.
                return obj.ToString();
            }

            // Uses the exact runtime type, so an unregistered type throws KeyNotFoundException
            // here.
            return serializers[obj.GetType()].Serialize(obj);
        }

        /// <summary>
        /// Reached only through reflection by its name in Deserialize. Renaming it or changing its
        /// binding makes GetMethod return null there. The cast unboxes the element produced by the
        /// recursive Deserialize call.
        /// </summary>
        static Spread<T> createScalar<T>(object item)
        {
            var output = new Spread<T>();
            output.SetScalar((T)item);
            return output;
        }

        /// <summary>
        /// Mirrors Serialize: a Spread type is rebuilt as a one-item Spread from its element's
        /// text. Arrays without a table entry are rebuilt as one-item arrays; float[] and double[]
        /// use their table entries directly.
        /// </summary>
        public object Deserialize(Type type, string data)
        {
            if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                var tempType = type.GetGenericArguments()[0];
                // The element type is known only at runtime, so the generic helper is closed over
                // it by reflection before it can build the Spread.
                var enumerableFunction = GetType().GetMethod("createScalar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(new Type[] { tempType });
                var tempItem = Deserialize(tempType, data);
                return enumerableFunction.Invoke(null, new object[] { tempItem });
            }

            if (type.IsArray && !serializers.ContainsKey(type))
            {
                var elementType = type.GetElementType();
                // Length 1 matches Serialize, which writes only the first element, so "7" read as
                // int[] yields {7}.
                var array = Array.CreateInstance(elementType, 1);
                array.SetValue(Deserialize(elementType, data), 0);
                return array;
            }

            if (type.IsEnum)
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a name the
                // enum does not define.
                return Enum.Parse(type, data);
            }

            return serializers[type].DeSerialize(data);
        }

        /// <summary>
        /// The returned closure reads p.Value each time it is called, so it always writes the
        /// parameter's current value. For a non-enum T with no table entry, the lookup throws now,
        /// not when the closure runs. The cast lets the typed delegate be called without boxing.
        /// </summary>
        public Func<string> GetSerializer<T>(INodeParameter<T> p)
        {
            if (typeof (T).IsEnum)
            {
                return () => p.Value.ToString();
            }

            var serializer = (StringSerializer<T>)serializers[typeof(T)];
            return () => serializer.SerializeFunction(p.Value);
        }

        public Action<string> GetDeserializer<T>(INodeParameter<T> p)
        {
            if (typeof (T).IsEnum)
            {
                // Each call parses the text and assigns it to p.Value, so a parse failure throws
                // before the parameter is changed.
                return (s) => p.Value = (T)Enum.Parse(typeof (T), s);
            }

            var serializer = (StringSerializer<T>)serializers[typeof(T)];
            return (s) => p.Value = serializer.DeserializeFunction(s);
        }
    }
}
