/*
 * Thin wrappers that forward aligned unmanaged allocation, zero-filling and release to
 * SharpDX.Utilities.
 */
using System;

namespace SeldaVik.Core
{
    public static partial class Utilities
    {
        /// <summary>
        /// Unmanaged memory aligned to align bytes; release it with FreeMemory.
        /// </summary>
        public static IntPtr AllocateMemory(int sizeInBytes, int align = 16)
        {
            return SharpDX.Utilities.AllocateMemory(sizeInBytes, align);
        }

        public static void ClearMemory(IntPtr memory, int sizeInBytes)
        {
            // Fills sizeInBytes bytes with the value 0; AllocateMemoryZero relies on this right
            // after allocating.
            SharpDX.Utilities.ClearMemory(memory, 0, sizeInBytes);
        }

        public static void FreeMemory(IntPtr memory)
        {
            SharpDX.Utilities.FreeMemory(memory);
        }
    }
}
