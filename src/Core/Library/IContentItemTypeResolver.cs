/*
 * Maps a path to a type Guid, with CanResolve telling whether Resolve applies to that path.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Library
{
    [ComVisible(false)]
    public interface IContentItemTypeResolver
    {
        bool CanResolve(string path);
        Guid Resolve(string path);
    }
}
