/*
 * Writes one value into elementCount entries of data starting at writeOffset; the caller keeps
 * that range in bounds.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Maths.Generators {
    [ComVisible(false)]
    public static class UniformGenerator {
        public static void GenerateFloat(Single value, Single[] data, Int32 writeOffset, Int32 elementCount)
        {
            for (int i = 0; i < elementCount; i++)
            {
                data[i + writeOffset] = value;
            }
        }
    }
}
