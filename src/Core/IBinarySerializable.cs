/*
 * Exposes its state as a byte array and loads its state from one.
 */
namespace SeldaVik.Core
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IBinarySerializable
    {
        byte[] BinaryData { get; }
        void LoadBinaryData(byte[] data);
    }
}
