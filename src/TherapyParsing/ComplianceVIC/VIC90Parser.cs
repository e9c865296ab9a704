using System;
using System.Buffers.Binary;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;

namespace Zentevik.Obtedex.TherapyParsing.ComplianceVIC
{
    /// <summary>
    /// Reads a VIC90 code: the number's eight bytes, lowest first, are a checksum of the seven
    /// above it, TotalDays, DaysUsed, DaysOver4Hours and two bytes of AverageUsageMinutes.
    /// </summary>
    public class VIC90Parser
    {
        private readonly ulong code;

        public VIC90Parser(ulong code)
        {
            this.code = code;
        }

        public VIC90ParsingStatus Parse(out ComplianceVIC90RawData parsedVIC90)
        {
            parsedVIC90 = null;
            byte[] bytes = new byte[8];
            BinaryPrimitives.WriteUInt64LittleEndian(bytes, code);

            if (Checksum.Sum(new ArraySegment<byte>(bytes, 1, 7)) != bytes[0])
            {
                return VIC90ParsingStatus.ParsingReturnFailure;
            }

            parsedVIC90 = new ComplianceVIC90RawData();
            parsedVIC90.TotalDays = bytes[1];
            parsedVIC90.DaysUsed = bytes[2];
            parsedVIC90.DaysOver4Hours = bytes[3];
            parsedVIC90.AverageUsageMinutes = BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(4));
            return VIC90ParsingStatus.ParsingReturnSuccess;
        }
    }
}
