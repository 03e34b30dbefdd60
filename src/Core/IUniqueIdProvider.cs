/*
 * Anything identified by a single Guid.
 */
using System;

namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IUniqueIdProvider
    {
        Guid UniqueId { get; }
    }
}
