/*
 * Pins the exact bytes of the request encoders, the corrupt-log filter's output, and which
 * validation tags count as errors. Packets for protocol versions 1 and 3 differ in the length
 * byte, one header byte and the trailing CRC, which is two bytes in versions 1 and 2 and four in
 * version 3. An unsupported version or a null string makes an encoder return false.
 */
using System.Collections.Generic;
using System.Linq;
using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv1;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace TherapyParsing.Tests
{
    public class EncodeAndValidationTests
    {
        [Fact]
        public void GetConfigRequestEndsWithTheCRCOfItsVersion()
        {
            List<byte> packet;
            // Byte 1 is the total packet length, 10 here, and byte 2 is 0. The last two bytes are
            // the CRC.
            Assert.True(DataEncodeDecode.EncodeGetConfigRequest(1, 0x10, 2, 1, out packet));
            Assert.Equal(new byte[] { 1, 10, 0, 3, 0x10, 2, 0x20, 1, 0xD1, 0xF1 }, packet);
            Assert.True(DataEncodeDecode.EncodeGetConfigRequest(3, 0x10, 2, 1, out packet));
            Assert.Equal(new byte[] { 3, 12, 0, 3, 0x10, 2, 0x24, 1, 0x1B, 0xDF, 0x05, 0xA5 }, packet);
            // Version 4 is refused, and packet comes back as an empty list, not null.
            Assert.False(DataEncodeDecode.EncodeGetConfigRequest(4, 0x10, 2, 1, out packet));
            Assert.Empty(packet);
        }

        [Fact]
        public void ModemSetConfigRequestCarriesTheThreeStrings()
        {
            // Each string is written as its ASCII bytes plus a zero byte, so "ab", "u" and "" take
            // 3, 2 and 1 bytes between the header and the CRC.
            var settings = new UDFv1ModemFCV0SetConfigRequestID1 { AccessPointName = "ab", Username = "u", Password = "" };
            List<byte> packet;
            Assert.True(DataEncodeDecode.EncodeSetConfigRequest(1, 0x10, 2, settings, out packet));
            Assert.Equal(new byte[] { 1, 16, 0, 5, 0x10, 2, 40, 1, 97, 98, 0, 117, 0, 0, 0xB0, 0x3D }, packet);
            Assert.True(DataEncodeDecode.EncodeSetConfigRequest(3, 0x10, 2, settings, out packet));
            Assert.Equal(new byte[] { 3, 18, 0, 5, 0x10, 2, 44, 1, 97, 98, 0, 117, 0, 0, 0xA3, 0x86, 0x7B, 0x49 }, packet);
            // A null Password makes the encoder refuse the whole request.
            settings.Password = null;
            Assert.False(DataEncodeDecode.EncodeSetConfigRequest(1, 0x10, 2, settings, out packet));
        }

        [Theory]
        [InlineData(2, new byte[] { 0x59, 0x44 })]
        [InlineData(3, new byte[] { 0xF2, 0xFF, 0xEE, 0x2D })]
        public void RawSetConfigRequestEndsWithThePayloadCRC(byte version, byte[] crc)
        {
            List<byte> packet;
            Assert.True(DataEncodeDecode.EncodeSetConfigRequest(version, 0x10, 2, 7, new List<byte> { 1, 2, 3, 4, 5 }, out packet));
            // One expected packet serves both rows: its length is 13 plus the CRC width, the five
            // payload bytes follow the header, and the row's CRC comes last.
            Assert.Equal(new byte[] { version, (byte)(13 + crc.Length), 0, 5, 0x10, 2, (byte)(version + 36 + crc.Length), 7, 1, 2, 3, 4, 5 }.Concat(crc), packet);
        }

        [Fact]
        public void CorruptLogBecomesOneEpochPacket()
        {
            // The intact record must come back as the very same array. The corrupt four bytes come
            // back wrapped in a new packet.
            byte[] intact = TestData.Session(TestData.Night, 3600);
            byte[] corrupt = { 2, 200, 0, 9 };
            List<byte[]> filtered = TherapyDataValidation.FilterCorruptLogData(new List<byte[]> { intact, corrupt });

            Assert.Same(intact, filtered[0]);
            byte[] epoch = filtered[1];
            // The length field is bytes 1 and 2, low byte first, and it must equal the actual
            // length of 31.
            Assert.Equal(31, epoch[1] | epoch[2] << 8);
            Assert.Equal(31, epoch.Length);
            Assert.Equal(Checksum.Sum(epoch, 15), epoch[15]);
            Assert.Equal((byte)EncorePacket.EventEpochtime, epoch[16]);
            // The corrupt bytes are carried unchanged at offsets 25 to 28, between the event
            // header and the final two CRC bytes.
            Assert.Equal(corrupt, epoch.Skip(25).Take(4));
            Assert.Equal(Checksum.CRC16(epoch, 16, 13), epoch[29] | epoch[30] << 8);
        }

        [Fact]
        public void OnlyErrorsAreFatalAndWarningsAreParsingErrors()
        {
            // Tags match the literal strings Warning and Error that AddResult writes. Any result
            // counts as a parsing error, only Error counts as fatal, and a null set counts as
            // neither.
            var warnings = new ValidationResults();
            warnings.AddResult(new ValidationResult("m", null, "k", "Warning", null));
            var errors = new ValidationResults();
            errors.AddResult(new ValidationResult("m", null, "k", "Error", null));

            Assert.False(TherapyDataValidation.HasFatalParsingErrors(warnings));
            Assert.True(TherapyDataValidation.HasParsingErrors(warnings));
            Assert.True(TherapyDataValidation.HasFatalParsingErrors(errors));
            Assert.True(TherapyDataValidation.HasParsingErrors(errors));
            Assert.False(TherapyDataValidation.HasParsingErrors(new ValidationResults()));
            Assert.False(TherapyDataValidation.HasFatalParsingErrors(null));
            Assert.False(TherapyDataValidation.HasParsingErrors(null));
        }
    }
}
