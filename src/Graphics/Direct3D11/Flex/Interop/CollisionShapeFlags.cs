/*
 * The low three bits, TypeMask, hold a type value; Dynamic and Trigger occupy bits 3 and 4.
 */
using System;
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    [Flags]
    public enum CollisionShapeFlags
    {
        TypeMask = 0x7,

        Dynamic = 1 << 3,
        Trigger = 1 << 4
    }
}
