namespace SharpDX
{
    /// <summary>
    /// Units for angle values. The members take the implicit values 0 to 3 in order.
    /// </summary>
    public enum AngleType
    {
        /// <summary>Specifies the angle in spins.</summary>
        Revolution,
        /// <summary>Specifies the angle in degrees.</summary>
        Degree,
        /// <summary>Specifies the angle in radians.</summary>
        Radian,
        /// <summary>Specifies the angle in gradians.</summary>
        Gradian,
    }
}
