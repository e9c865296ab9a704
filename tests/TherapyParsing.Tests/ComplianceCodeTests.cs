/*
 * Builds VIC90 codes from chosen figures and checks that DecodeVIC90Code returns those figures,
 * rejects corrupt or non-numeric input, and that ValidateRawComplianceVIC90 enforces its four
 * limits.
 */
using System;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace TherapyParsing.Tests
{
    public class ComplianceCodeTests
    {
        /// <summary>
        /// The VIC90 code of the given figures, its checksum byte added.
        /// </summary>
        private static string Code(byte totalDays, byte daysUsed, byte daysOver4Hours, ushort averageUsageMinutes, int checksumError = 0)
        {
            // Byte 0 is the checksum slot and is still 0 while the sum is taken.
            // AverageUsageMinutes goes low byte first: for 90, 80, 70, 400 the bytes are 0, 90,
            // 80, 70, 144, 1, 0, 0.
            var bytes = new byte[] { 0, totalDays, daysUsed, daysOver4Hours, (byte)averageUsageMinutes, (byte)(averageUsageMinutes >> 8), 0, 0 };
            // The sum is cut to one byte, and checksumError shifts it to make a code that is off
            // by that amount. For the bytes above, 385 becomes 129.
            bytes[0] = (byte)(bytes.Sum(b => b) + checksumError);
            return BitConverter.ToUInt64(bytes, 0).ToString();
        }

        [Fact]
        public void VIC90CodeGivesItsFigures()
        {
            ComplianceVIC90RawData data;
            Assert.Equal(VIC90ParsingStatus.ParsingReturnSuccess, DataEncodeDecode.DecodeVIC90Code(Code(90, 80, 70, 400), out data));
            Assert.Equal((90, 80, 70, 400), (data.TotalDays, data.DaysUsed, data.DaysOver4Hours, data.AverageUsageMinutes));
        }

        [Fact]
        public void BadVIC90CodesFail()
        {
            ComplianceVIC90RawData data;
            // A bad checksum, an empty string, a negative number and a non-digit string must each
            // fail and leave data null.
            foreach (string code in new[] { Code(90, 80, 70, 400, 1), "", "-5", "12a4" })
            {
                Assert.Equal(VIC90ParsingStatus.ParsingReturnFailure, DataEncodeDecode.DecodeVIC90Code(code, out data));
                Assert.Null(data);
            }

            // This code has a correct checksum but DaysUsed over TotalDays. Decoding fails, yet
            // data is still filled in, as the next assert reads.
            Assert.Equal(VIC90ParsingStatus.ParsingReturnFailure, DataEncodeDecode.DecodeVIC90Code(Code(30, 31, 0, 0), out data));
            Assert.Equal(31, data.DaysUsed);
        }

        [Fact]
        public void VIC90ValidationGivesOneErrorForEachBrokenRule()
        {
            // Each limit reached exactly passes. One past each limit gives four Keys in the
            // validator's check order, all tagged Error.
            var limits = new ComplianceVIC90RawData { TotalDays = 90, DaysUsed = 90, DaysOver4Hours = 90, AverageUsageMinutes = 1440 };
            Assert.True(TherapyDataValidation.ValidateRawComplianceVIC90(limits).IsValid);

            var broken = new ComplianceVIC90RawData { TotalDays = 91, DaysUsed = 92, DaysOver4Hours = 93, AverageUsageMinutes = 1441 };
            Assert.Equal(new[] { "TotalDaysOver90", "DaysUsedOverTotalDays", "DaysOver4HoursOverDaysUsed", "AverageUsageOver1440Minutes" },
                TherapyDataValidation.ValidateRawComplianceVIC90(broken).Select(result => result.Key));
            Assert.All(TherapyDataValidation.ValidateRawComplianceVIC90(broken), result => Assert.Equal("Error", result.Tag));
        }
    }
}
