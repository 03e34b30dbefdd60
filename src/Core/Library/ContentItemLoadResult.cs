/*
 * Outcome of loading a content item: a result kind, the loaded object, and any exception raised.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public struct ContentItemLoadResult
    {
        public ContentItemLoadResultKind Result;
        public object Content;
        public Exception error;
    }
}
