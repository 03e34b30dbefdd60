
/*
 * Eight shader variable kinds: scalar float, int, uint and bool, three vector widths, and matrix.
 */
namespace SeldaVik.Core.D3DCompiler.Reflection
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum VariableKind
    {
        Float,
        Int,
        UnsignedInt,
        Bool,
        Vector2,
        Vector3,
        Vector4,
        Matrix
    }
}
