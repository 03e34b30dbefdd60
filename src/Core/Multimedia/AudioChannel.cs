namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// A playable stream of the BASS library; Handle is 0 when no stream could be made.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class AudioChannel
    {
        public readonly int Handle;

        public AudioChannel(int handle)
        {
            Handle = handle;
        }
    }
}
