using System.Collections.Generic;

namespace Encore.Utilities
{
    /// <summary>
    /// Byte sum and CRC-16/CCITT-FALSE checks.
    /// </summary>
    public static class Checksum
    {
        public static byte Sum(IList<byte> data)
        {
            return Sum(data, data.Count);
        }

        /// <summary>
        /// The sum of the first count bytes, mod 256.
        /// </summary>
        public static byte Sum(IList<byte> data, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += data[i];
            }
            return sum;
        }

        public static ushort CRC16(IList<byte> data)
        {
            return CRC16(data, 0, data.Count);
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: poly 0x1021, init 0xFFFF, no reflection, no final xor.
        /// </summary>
        public static ushort CRC16(IList<byte> data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
