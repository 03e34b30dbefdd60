using System;
namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// User-defined attributes are assigned to each particle based on the options used.
    /// </summary>
    [Flags]
    public enum FlexOptionalAttributes
    {
        /// <summary>
        /// Flags combined with bitwise or. Test a member by masking against its full value; each
        /// member occupies a single bit.
        /// </summary>
        None = 0,
        Color = 1,
        TextureCoordinates = 2,
        Triangles = 4,
        Anisotropy = 8,
        Density = 16,
        RigidBodies = 32,
        RestPosition = 64,
        DisplayIndices = 128
    }
}
