namespace Autofac.Core
{
    /// <summary>
    /// Describes whether component instances are shared.
    /// <seealso cref="IComponentRegistration.Sharing"/>.
    /// </summary>
    public enum InstanceSharing
    {
        /// <summary>
        /// Each request produces a new component instance.
        /// </summary>
        None,
        /// <summary>
        /// Component instances are shared (given appropriate component lifetime).
        /// </summary>
        Shared
    }
}
