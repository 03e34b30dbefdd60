namespace SeldaVik.Core.Graphics.Lights
{
    /// <summary>
    /// The first two modes use the sky colour; the Pure modes use the lightmap colour.
    /// </summary>
    public enum LightMapMode
    {
        /// <summary>
        /// Results in: (skyColor * skyAoFactor * lightmap.intensity) * diffuseResult
        /// </summary>
        IntensityMultiply,

        /// <summary>
        /// Results in: (skyColor * skyAoFactor * lightmap.intensity) + diffuseResult
        /// </summary>
        IntensityAdditive,

        /// <summary>
        /// Results in: (lightmap.color * aoFactor * lightmap.intensity) + diffuseResult
        /// </summary>
        PureAdditive,

        /// <summary>
        /// Results in: (lightmap.color * aoFactor * lightmap.intensity * diffuseColor)
        /// </summary>
        PureAdditiveDiffuse
    }
}
