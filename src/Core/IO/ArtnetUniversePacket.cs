using System;
namespace SeldaVik.Core.IO
{
    /// <summary>
    /// Fixed 530-byte packet: 18 header bytes followed by 512 channel slots starting at offset 18.
    /// </summary>
    public class ArtnetUniversePacket
    {
        const int dataOffset = 18;
        byte[] packet = new byte[512 + dataOffset];
        readonly static byte[] artNetHeader = new byte[] { 65, 114, 116, 45, 78, 101, 116, 0 };

        public ArtnetUniversePacket(int defaultUniverse = 0)
        {
            Buffer.BlockCopy(artNetHeader, 0, packet, 0, artNetHeader.Length);
            packet[8] = Convert.ToByte(LoByte(0x5000)); // OpOutput (Previously known as OpDmx and OpOutput, which are becoming obsolete)
            packet[9] = Convert.ToByte(HiByte(0x5000));
            packet[10] = 0; // ArtNet Version
            // Protocol version 14, high byte first.
            packet[11] = 0x0e;
            packet[12] = 0; // Sequence
            packet[13] = 0; // Port: physical port (DMX-512 physical, to differentiate between multiple DMX-512 outputs) on a single device.
            // The universe is stored low byte first: 300 gives packet[14] = 44 and packet[15] = 1.
            packet[14] = Convert.ToByte(LoByte(defaultUniverse));
            packet[15] = Convert.ToByte(HiByte(defaultUniverse));
            // packet[16 - 17] is data length - defaults to 512 - high byte first
            packet[16] = Convert.ToByte(HiByte(512));
            packet[17] = Convert.ToByte(LoByte(512));
        }

        /// <summary>
        /// Only the low 16 bits are kept. Packet returns the same array, so a change made here
        /// shows in it.
        /// </summary>
        public int Universe { // Sets the universe
            set
            {
                packet[14] = Convert.ToByte(LoByte(value));
                packet[15] = Convert.ToByte(HiByte(value));
            }
        }

        public byte[] Packet
        {
            get
            {
                return packet;
            }
        }

        /// <summary>
        /// Return the low byte of an integer value
        /// </summary>
        /// <param name="wParam">Integer value</param>
        object LoByte(int wParam)
        {
            return wParam & 255;
        }

        /// <summary>
        /// Returns the high byte of a 16 bit value
        /// </summary>
        /// <param name="wParam">Integer value</param>
        object HiByte(int wParam)
        {
            return wParam / 256 & 255;
        }

        short MakeInt16(byte lsb, byte msb)
        {
            return (short)((msb << 8) + lsb);
        }
    }
}
