/*
 * The two internal bit-shift directions, left and right.
 */
namespace Ciloci.Flee
{
    internal enum ShiftOperation
    {
        LeftShift,
        RightShift
    }
}
