namespace Autofac.Core
{
    /// <summary>
    /// Locates the lifetime scope that instances of a component are attached to.
    /// </summary>
    public interface IComponentLifetime
    {
        /// <summary>
        /// Finds the scope in which a new instance should be shared.
        /// </summary>
        /// <param name="mostNestedVisibleScope">The most-nested
        /// scope in which an instance should be located.</param>
        /// <returns>
        /// A scope in which the instance should be located.
        /// </returns>
        ISharingLifetimeScope FindScope(ISharingLifetimeScope mostNestedVisibleScope);
    }
}
