using System;

namespace Autofac.Core
{
    /// <summary>
    /// A lifetime scope in which instances can be shared.
    /// </summary>
    public interface ISharingLifetimeScope : ILifetimeScope
    {
        /// <summary>
        /// Gets the root lifetime scope associated with this lifetime scope.
        /// </summary>
        ISharingLifetimeScope RootLifetimeScope { get; }

        /// <summary>
        /// Gets the parent lifetime scope associated with this lifetime scope. Will be null
        /// if this is the root lifetime scope for a group of related lifetime scopes.
        /// </summary>
        ISharingLifetimeScope ParentLifetimeScope { get; }

        /// <summary>
        /// Retrieves an existing shared instance. If not present, invokes <paramref name="creator"/>
        /// and adds that instance to the collection.
        /// </summary>
        /// <param name="id">The id to look up.</param>
        /// <param name="creator">A callback that produces the instance.</param>
        /// <returns>Either a new instance, or a previously-created shared instance.</returns>
        object GetOrCreateAndShare(Guid id, Func<object> creator);
    }
}
