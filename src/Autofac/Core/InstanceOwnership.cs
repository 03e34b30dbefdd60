namespace Autofac.Core
{
    /// <summary>
    /// Controls whether the component instances returned by the container
    /// are automatically disposed when their containing scope is disposed.
    /// </summary>
    public enum InstanceOwnership
    {
        /// <summary>
        /// The component instances are not owned by Autofac. They will not be disposed when their containing lifetime
        /// scope is disposed.
        /// </summary>
        ExternallyOwned,
        /// <summary>
        /// The component instances will be disposed when their containing lifetime
        /// scope is disposed.
        /// </summary>
        OwnedByLifetimeScope
    }
}
