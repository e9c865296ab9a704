/*
 * Computes the reflected CRC-32 over a whole byte list or a range of it, shifting each byte in low
 * bit first with a bitwise loop instead of a table.
 */
using System.Collections.Generic;

namespace Encore.Utilities
{
    /// <summary>
    /// CRC-32: reflected poly 0xEDB88320, init and final xor 0xFFFFFFFF.
    /// </summary>
    public static class Crc32
    {
        public static uint ComputeCRC(IList<byte> data)
        {
            return ComputeCRC(data, 0, data.Count);
        }

        public static uint ComputeCRC(IList<byte> data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            // The final inversion makes an empty range give 0, because 0xFFFFFFFF inverted is
            // zero.
            return ~crc;
        }
    }
}
