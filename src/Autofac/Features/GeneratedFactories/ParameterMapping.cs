namespace Autofac.Features.GeneratedFactories
{
    /// <summary>
    /// Determines how user-supplied factory parameters are matched to
    /// constructor or property-related contextual parameters.
    /// </summary>
    public enum ParameterMapping
    {
        /// <summary>
        /// Adapt the matching to the supplied parameters.
        /// </summary>
        Adaptive,

        /// <summary>
        /// Match user-supplied parameters by name.
        /// </summary>
        ByName,

        /// <summary>
        /// Match user-supplied parameters by type.
        /// </summary>
        ByType,

        /// <summary>
        /// Match by position.
        /// </summary>
        ByPosition
    }
}
