/*
 * Exposes a content object and its declared type for serialization, plus a post-properties flag.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ISerializableContent
    {
        Type SerializedContentType { get; }
        object SerializedContentObject { get; set; }
        bool ApplyPostProperties { get; }
    }
}
