/*
 * Key-value cache with try-get and set. Keys must implement IEquatable of their own type.
 */
namespace SeldaVik.Core
{
    using System;

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ICache<TKey, TData> where TKey: IEquatable<TKey> {
        
        bool TryGetData(TKey key, out TData data);
        void SetData(TKey key, TData data);
    }
}
