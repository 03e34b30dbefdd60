/*
 * Implements ICache with a list of key/data pairs searched linearly, matching keys with
 * EqualityComparer<TKey>.Default. SetData either overwrites the data of a matching key or appends
 * a new entry, so each key appears once; no entry is ever removed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SeldaVik.Core
{
    [ComVisible(false)]
    public sealed class MemoryCache<TKey, TData> : ICache<TKey, TData>
        where TKey : IEquatable<TKey>
    {
        private List<Content> content = new List<Content>();

        public bool TryGetData(TKey key, out TData data)
        {
            for (int i = 0; i < content.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(content[i].Key, key))
                {
                    data = content[i].Data;
                    return true;
                }
            }

            // On a miss the out parameter must still be assigned, so it gets default(TData).
            data = default(TData);
            return false;
        }

        public void SetData(TKey key, TData data)
        {
            for (int i = 0; i < content.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(content[i].Key, key))
                {
                    content[i].Data = data;
                    return;
                }
            }

            Content c = new Content();
            c.Key = key;
            c.Data = data;
            content.Add(c);
        }

        /// <summary>
        /// Content is a class, so content[i].Data = data at 149 writes through the list item; with
        /// a struct that assignment would not compile.
        /// </summary>
        private class Content
        {
            public TKey Key;
            public TData Data;
        }
    }
}
