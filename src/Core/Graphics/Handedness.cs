/*
 * Handedness with explicit values: Left is 0 and Right is 1.
 */
namespace SeldaVik.Core.Graphics
{
    public enum Handedness
    {
        Left = 0,
        Right = 1,
    }
}
