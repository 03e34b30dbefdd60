/*
 * A behaviour that is attached to and detached from items of type T.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IBehaviour<T>
    {
        void Attach(T item);

        void Detach(T item);
    }
}
