using System;

namespace SeldaVik.Core
{
    /// <summary>
    /// An implementation of IUniqueIdProvider that returns a singular immutable Guid
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DefaultUniqueIdProvider : IUniqueIdProvider
    {
        public DefaultUniqueIdProvider(Guid uid)
        {
            UniqueId = uid;
        }

        /// <summary>
        /// Set only by the constructor and never changed afterwards.
        /// </summary>
        public Guid UniqueId { get; private set; }
    }
}
