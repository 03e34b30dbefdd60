namespace Autofac.Core
{
    /// <summary>
    /// Represents a package of component registration logic that can
    /// be reused.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Apply the module to the component registry.
        /// </summary>
        /// <param name="componentRegistry">Component registry.</param>
        void Configure(IComponentRegistry componentRegistry);
    }
}
