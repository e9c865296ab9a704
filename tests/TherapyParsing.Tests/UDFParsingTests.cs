/*
 * Checks the UDF parser on its own: joining several device logs into one download, setting damaged
 * packets aside, refusing unreadable logs, the obsolete single-array overload, decoding config
 * responses, and filtering a download to its essential packets. Damage is made by flipping chosen
 * bytes of packets from the shared builders.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv1;
using Zentevik.Obtedex.TherapyParsing.Main;
using static TherapyParsing.Tests.TestData;

namespace TherapyParsing.Tests
{
    public class UDFParsingTests
    {
        [Fact]
        public void DeviceLogsParseIntoOneDownload()
        {
            byte[] log1 = Join(Session(Night, 3600), DataPacket(EncorePacket.Waveform, Night.AddMinutes(5), 1, 2, 3));
            byte[] log2 = Join(DataPacket(EncorePacket.Questionnaire, Night, 4, 5), DataPacket(EncorePacket.DeviceDiagnostic, Night, 0x34, 0x12));

            // The middle log {2, 99} holds no complete packet and is not listed among the invalid
            // packets.
            var download = (UDFDownload)TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { log1, new byte[] { 2, 99 }, log2 });

            // The parser adds an EventEpochtime packet and a Parser diagnostic with code 1 that no
            // input log contained, placed after the first log's packets.
            Assert.Equal(new[] { EncorePacket.TherapySession, EncorePacket.Waveform, EncorePacket.EventEpochtime, EncorePacket.Questionnaire, EncorePacket.DeviceDiagnostic },
                download.ValidPackets.Select(packet => packet.PacketType));
            Assert.Empty(download.InvalidPackets);
            Assert.Equal(new byte[] { 4, 5 }, download.Questionnaires.Single().Answers);
            Assert.Equal(Night, download.Questionnaires[0].Date);
            // Payload bytes 0x34, 0x12 read as code 0x1234, low byte first.
            Assert.Equal(new[] { (DeviceDiagnosticCategory.Parser, 1), (DeviceDiagnosticCategory.Device, 0x1234) },
                download.DeviceDiagnostics.Select(diagnostic => (diagnostic.Category, diagnostic.Code)));
            Assert.True(TherapyDataValidation.ValidateIDeviceDataFormat(download).IsValid);
        }

        /// <summary>
        /// Each case flips one field of the 31-byte packet: 0x02 ^ 0x0B makes version 9, index 3 is
        /// a fixed header byte, 15 the header checksum, 21 the payload length, 29 the CRC.
        /// </summary>
        [Theory]
        [InlineData(0, 0x0B)]
        [InlineData(3, 0x01)]
        [InlineData(15, 0xFF)]
        [InlineData(21, 0x01)]
        [InlineData(29, 0xFF)]
        public void DamagedPacketIsSetAsideWithAWarning(int index, byte mask)
        {
            byte[] damaged = Session(Night, 60);
            damaged[index] ^= mask;

            var download = (UDFDownload)TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { Join(Session(Night, 60), damaged) });

            Assert.Single(download.ValidPackets);
            // The damaged packet's bytes are kept as they were, and validation gives one warning
            // keyed InvalidPacket.
            Assert.Equal(damaged, download.InvalidPackets.Single());
            var result = TherapyDataValidation.ValidateIDeviceDataFormat(download).Single();
            Assert.Equal(("InvalidPacket", "Warning"), (result.Key, result.Tag));
        }

        [Fact]
        public void UnreadableLogsGiveNull()
        {
            byte[] unknownVersion = Session(Night, 60);
            unknownVersion[0] = 9;
            Assert.Null(TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]>()));
            // Both an empty list and a log of unknown version give null rather than an empty
            // download.
            Assert.Null(TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { unknownVersion }));
        }

#pragma warning disable CS0618
        [Fact]
        public void ObsoleteParseEndsTheWalkAtABadLength()
        {
            byte[] session = Session(Night, 60);
            // The trailing fragment claims a length far beyond its 4 bytes, so the walk stops and
            // the rest becomes one invalid packet.
            var download = (UDFDownload)TherapyDataParsing.ParseUDFDeviceLog(Join(session, new byte[] { 2, 99, 0, 0 }));

            Assert.Equal(session, download.ValidPackets.Single().RawData);
            Assert.Equal(new byte[] { 2, 99, 0, 0 }, download.InvalidPackets.Single());
            Assert.Null(TherapyDataParsing.ParseUDFDeviceLog(new byte[] { 2, 7, 0, 0, 0 }));
        }
#pragma warning restore CS0618

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void GetConfigResponseGivesTheModemSettings(byte version)
        {
            UDFConfigPayload payload;
            // Message type 4 marks a get-config response; config ID 1 decodes to modem settings
            // for versions 1 and 3 alike.
            Assert.True(DataEncodeDecode.DecodeGetConfigResponse(ConfigResponse(version, 4, 1, ModemSettings("apn.example", "user", "secret")), out payload));
            var settings = (UDFv1ModemFCV0ConfigID1)payload;
            Assert.Equal(("apn.example", "user", "secret"), (settings.AccessPointName, settings.Username, settings.Password));
        }

        [Fact]
        public void BadGetConfigResponsesAreRefused()
        {
            byte[] response = ConfigResponse(2, 4, 1, ModemSettings("a", "u", "p"));
            byte[] badCRC = (byte[])response.Clone();
            badCRC[badCRC.Length - 1] ^= 0xFF;

            // A flipped final byte, two responses back to back, and config ID 2 are each refused
            // with a null payload.
            foreach (byte[] data in new[] { badCRC, Join(response, response), ConfigResponse(2, 4, 2, ModemSettings("a", "u", "p")) })
            {
                UDFConfigPayload payload;
                Assert.False(DataEncodeDecode.DecodeGetConfigResponse(data, out payload));
                Assert.Null(payload);
            }
        }

        [Fact]
        public void SetConfigResponseGivesItsStatus()
        {
            ConfigStatusType status;
            Assert.True(DataEncodeDecode.DecodeSetConfigResponse(ConfigResponse(3, 6, 1, 2), out status));
            // Status byte 2 maps to InvalidPayload; 9 gives UnknownError.
            Assert.Equal(ConfigStatusType.InvalidPayload, status);
            Assert.True(DataEncodeDecode.DecodeSetConfigResponse(ConfigResponse(1, 6, 1, 9), out status));
            Assert.Equal(ConfigStatusType.UnknownError, status);
            // A get-config response (type 4) is refused, and the status is still set to
            // UnknownError.
            Assert.False(DataEncodeDecode.DecodeSetConfigResponse(ConfigResponse(1, 4, 1, ModemSettings("a", "u", "p")), out status));
            Assert.Equal(ConfigStatusType.UnknownError, status);
        }

        [Fact]
        public void EssentialTherapyDataLeavesOutWaveforms()
        {
            byte[] session = Session(Night, 60);
            byte[] diagnostic = DataPacket(EncorePacket.DeviceDiagnostic, Night, 1, 0);
            var download = (UDFDownload)TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { Join(session, DataPacket(EncorePacket.Waveform, Night, 7), diagnostic) });

            // The filter returns the kept packets' raw bytes joined in order, dropping the
            // waveform; an empty download gives an empty array.
            Assert.Equal(Join(session, diagnostic), TherapyDataParsing.FilterUDFDownToEssentialTherapyData(download));
            Assert.Empty(TherapyDataParsing.FilterUDFDownToEssentialTherapyData(new UDFDownload()));
        }
    }
}
