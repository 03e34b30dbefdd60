/*
 * Extends the pin and event-pin factories with typed data sources, sinks, sinks with a default
 * value and sink collectors, each built from property metadata. SetOrder takes the pin as a plain
 * object, so it accepts any pin the factory produced.
 */
namespace SeldaVik.Runtime.Graph
{
    public interface IRootPatchPinFactory : SeldaVik.API.IPinFactory, IEventPinFactory
    {
        SeldaVik.Core.IDataSource<T> CreateDataSource<T>(PropertyMetadata metadata);
        SeldaVik.Core.IDataSink<T> CreateDataSink<T>(PropertyMetadata metadata);
        SeldaVik.Core.IDataSink<T> CreateDataSinkWithDefault<T>(PropertyMetadata metadata, T defaultValue);
        SeldaVik.Core.IDataCollector<T> CreateSinkCollector<T>(PropertyMetadata metadata);
        
        void SetOrder(object pin,int order);
    }
}
