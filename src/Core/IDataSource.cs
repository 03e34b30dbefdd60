/*
 * A readable and writable value of type T.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IDataSource<T>
    {
        T Value { get; set; }
    }
}
