/*
 * Turns an unsigned integer into two or four bytes. The bytes are built lowest first and reversed
 * when the instance was made for big-endian order, which the constructor fixes for the instance's
 * lifetime.
 */
using System;

namespace Encore.Utilities
{
    /// <summary>
    /// Writes unsigned integers as bytes in the chosen byte order.
    /// </summary>
    public class ByteManipulator
    {
        private readonly bool littleEndian;

        public ByteManipulator(bool littleEndian)
        {
            this.littleEndian = littleEndian;
        }

        public byte[] UintToTwoByte(uint value)
        {
            // Bits above the low 16 are dropped, so 0x12345 gives 45 23 in little-endian order.
            return InOrder(new byte[] { (byte)value, (byte)(value >> 8) });
        }

        public byte[] UintToFourByte(uint value)
        {
            return InOrder(new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) });
        }

        private byte[] InOrder(byte[] littleEndianBytes)
        {
            if (!littleEndian)
            {
                Array.Reverse(littleEndianBytes);
            }
            return littleEndianBytes;
        }
    }
}
