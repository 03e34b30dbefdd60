using System;

namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// Opens the default output device of the BASS library once per process.
    /// </summary>
    public static class BassInitializerMinim
    {
        private static bool initialized;

        public static void Initialize()
        {
            if (initialized)
                return;
            AudioData.Bass.BASS_Init(-1, 44100, 0, IntPtr.Zero, IntPtr.Zero);
            initialized = true;
        }
    }
}
