/*
 * Reads a value that comes either from a default or from one attached IDataSource controller.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IDataSink<T>
    {
        T Value { get; }
        void SetDefault(T defaultValue);
        void AppendController(IDataSource<T> dataSource);
        void RemoveController();
    }
}
