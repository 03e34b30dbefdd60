/*
 * Creates typed data pins from property metadata: sources, sinks with or without a default value,
 * and collecting sinks; Delete takes a pin as a plain object.
 */
using SeldaVik.Core;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    [ComVisible(false)] // not visible to COM components
    public interface IDataPinFactory
    {
        IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata);
        IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata, T defaultvalue);
        IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata);
        IDataCollector<T> CreateDataSinkCollector<T>(PropertyMetadata metadata);
        void Delete(object pin);
    }
}
