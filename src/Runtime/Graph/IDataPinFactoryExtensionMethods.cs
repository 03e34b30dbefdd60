/*
 * Shorthand overloads that turn a pin name and order into a new PropertyMetadata and forward it to
 * the matching IDataPinFactory method, with order defaulting to 0.
 */
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)]
    public static class IDataPinFactoryExtensionMethods
    {
        public static IDataSink<T> CreateDataSink<T>(this IDataPinFactory pinFactory, string name, T defaultValue, int order = 0)
        {
            // PropertyMetadata throws ArgumentException for a null, empty or whitespace name, so
            // each overload here fails that way before it reaches the factory.
            return pinFactory.CreateDataSink<T>(new PropertyMetadata(name, order), defaultValue);
        }

        public static IDataSink<T> CreateDataSink<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSink<T>(new PropertyMetadata(name, order));
        }

        public static IDataSource<T> CreateDataSource<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSource<T>(new PropertyMetadata(name, order));
        }

        public static IDataCollector<T> CreateDataSinkCollector<T>(this IDataPinFactory pinFactory, string name, int order = 0)
        {
            return pinFactory.CreateDataSinkCollector<T>(new PropertyMetadata(name, order));
        }
    }
}
