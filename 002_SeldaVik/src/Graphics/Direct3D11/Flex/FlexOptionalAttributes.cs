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
        /// Flags combined with bitwise or. Test a member by masking against its full value, because
        /// several members span more than one bit.
        /// </summary>
        None = 0,
        Color = 1,
        TextureCoordinates = 2,
        Triangles = 6,
        Anisotropy = 12,
        Density = 24,
        RigidBodies = 48,
        RestPosition = 96,
        DisplayIndices = 192
    }
}
