/*
 * Holds items of T in a read-only list, signals sources attaching and detaching, and maps a source
 * object to its item.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IDataCollector<T>
    {
        IReadOnlyList<T> Value { get; }

        event EventHandler<GenericEventArgs<object>> SourceAttached;
        event EventHandler<GenericEventArgs<object>> SourceDetaching;

        T GetItemFromSource(object source);
    }
}
