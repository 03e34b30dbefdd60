/*
 * Names three cloth constraint kinds with the fixed values 0, 1 and 2.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex
{
    public enum ClothConstraintKind
    {
        Stretch = 0,
        Bend = 1,
        Shear = 2,
    }
}
