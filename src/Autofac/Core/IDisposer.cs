using System;

namespace Autofac.Core
{
    /// <summary>
    /// Tracks instances that must be disposed when their owner is disposed.
    /// </summary>
    public interface IDisposer : IDisposable
    {
        /// <summary>
        /// Add an instance that must be disposed when the disposer is itself disposed.
        /// </summary>
        /// <param name="instance">The instance to track.</param>
        void AddInstanceForDisposal(IDisposable instance);
    }
}
