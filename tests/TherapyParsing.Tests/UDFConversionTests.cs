/*
 * Checks the step from parsed UDF logs to patient therapy records: converting a parsed download,
 * moving waveforms into the sessions that contain them, record validation, the status of the
 * combined parse-and-convert call, and rebuilding a record from stored raw bytes. Inputs come from
 * the shared byte builders, mostly the shared Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;
using static TherapyParsing.Tests.TestData;

namespace TherapyParsing.Tests
{
    public class UDFConversionTests
    {
        /// <summary>
        /// One 1-hour session at Night, a waveform 30 minutes into it with samples 1 and 2, a
        /// questionnaire with answer 4, and a diagnostic whose payload bytes 3, 0 read as code 3.
        /// </summary>
        private static readonly byte[] Log = Join(Session(Night, 3600), DataPacket(EncorePacket.Waveform, Night.AddMinutes(30), 1, 2),
            DataPacket(EncorePacket.Questionnaire, Night, 4), DataPacket(EncorePacket.DeviceDiagnostic, Night, 3, 0));

        [Fact]
        public void DownloadBecomesARecordOfItsSessionsAndWaveforms()
        {
            DownloadInfo info = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { Log }));

            Assert.Equal((DeviceDataSource.UDF, SourceCategories.Device), (info.PTD.DataSource, info.PTD.SourceCategory));
            Assert.Equal((Night, TimeSpan.FromHours(1)), (info.PTD.Sessions.Single().StartTime, info.PTD.Sessions[0].Duration));
            Assert.Equal(new byte[] { 1, 2 }, info.PTD.Waveforms.Single().Samples);
            Assert.Equal(new byte[] { 4 }, info.PatientQuestionnaires.Single().Answers);
            Assert.Equal(3, info.DeviceDiagnostics.Single().Code);

            // A null download still gives a record, with both source fields Unknown and no
            // sessions, rather than throwing.
            PatientTherapyDeviceData empty = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(null).PTD;
            Assert.Equal((DeviceDataSource.Unknown, SourceCategories.Unknown), (empty.DataSource, empty.SourceCategory));
            Assert.Empty(empty.Sessions);
        }

        [Fact]
        public void WaveformsMoveIntoTheSessionThatHoldsTheirStart()
        {
            var ptd = new PatientTherapyDeviceData(SourceCategories.Device, DeviceDataSource.UDF);
            ptd.Sessions.Add(new TherapySession { StartTime = Night, Duration = TimeSpan.FromHours(1) });
            ptd.Sessions.Add(new TherapySession { StartTime = Night.AddHours(2), Duration = TimeSpan.FromHours(1) });
            // Sessions run 0–60 and 120–180 minutes after Night; waveforms start at 0, 60 and 150
            // minutes.
            foreach (int minutes in new[] { 0, 60, 150 })
            {
                ptd.Waveforms.Add(new Waveform { StartTime = Night.AddMinutes(minutes) });
            }

            TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);

            Assert.Equal(Night, ptd.Sessions[0].Waveforms.Single().StartTime);
            Assert.Equal(Night.AddMinutes(150), ptd.Sessions[1].Waveforms.Single().StartTime);
            // The waveform at minute 60 starts exactly when the first session ends, so a session's
            // end is excluded and that waveform stays in the loose list.
            Assert.Equal(Night.AddHours(1), ptd.Waveforms.Single().StartTime);
        }

        [Fact]
        public void RecordValidationFlagsAMissingRecordAndLooseWaveforms()
        {
            var ptd = new PatientTherapyDeviceData(SourceCategories.Device, DeviceDataSource.UDF);
            Assert.True(TherapyDataValidation.ValidateTherapyDeviceData(ptd).IsValid);
            ptd.Waveforms.Add(new Waveform());
            ptd.Waveforms.Add(new Waveform());

            // Each loose waveform yields its own warning, so two give two; a null record gives a
            // single error instead.
            Assert.Equal(new[] { "Warning", "Warning" }, TherapyDataValidation.ValidateTherapyDeviceData(ptd).Select(result => result.Tag));
            Assert.Equal("Error", TherapyDataValidation.ValidateTherapyDeviceData(null).Single().Tag);
        }

        [Fact]
        public void ParseToPTDReportsEachStatus()
        {
            byte[] session = Session(Night, 3600);
            byte[] damaged = Session(Night, 60);
            // Index 29 is the first CRC byte of the 31-byte session packet, so only the checksum
            // fails.
            damaged[29] ^= 0xFF;
            Func<byte[][], UDFParsingStatus> status = logs => TherapyDataParsing.ParseUDFDeviceLogToPTD(logs.ToList(), "s", "m", "f", "e", TransportTypes.Modem).Status;

            Assert.Equal(UDFParsingStatus.Success, status(new[] { session }));
            Assert.Equal(UDFParsingStatus.PartialSuccess, status(new[] { Join(session, damaged) }));
            // A waveform a day later falls in no session; that, a damaged packet, or an unreadable
            // second log each lowers the result to partial success.
            Assert.Equal(UDFParsingStatus.PartialSuccess, status(new[] { Join(session, DataPacket(EncorePacket.Waveform, Night.AddDays(1), 1)) }));
            Assert.Equal(UDFParsingStatus.PartialSuccess, status(new[] { session, new byte[] { 2 } }));
            // A set-config response (message type 6) reads without error but holds no therapy
            // data.
            Assert.Equal(UDFParsingStatus.Success_NoPTDData, status(new[] { ConfigResponse(1, 6, 1, 0) }));
            // An unknown first byte or a one-byte log fails outright.
            Assert.Equal(UDFParsingStatus.Failed_UDF, status(new[] { new byte[] { 9, 7, 0, 0, 0, 0, 0 } }));
            Assert.Equal(UDFParsingStatus.Failed_UDF, status(new[] { new byte[] { 2 } }));

            UDFParsingReturnStatus result = TherapyDataParsing.ParseUDFDeviceLogToPTD(new List<byte[]> { Log }, "s", "m", "f", "e", TransportTypes.Modem);
            PatientTherapyDeviceData ptd = result.Download.PTD;
            // The identifying strings and transport are copied onto the record unchanged.
            Assert.Equal(("s", "m", "f", "e", TransportTypes.Modem), (ptd.SerialNumber, ptd.ModelNumber, ptd.DeviceFirmwareVersion, ptd.ModemEncoreID, ptd.TransportSource));
            Assert.Single(ptd.Sessions[0].Waveforms);
        }

        [Fact]
        public void StoredUDFBecomesARecord()
        {
            Assert.Single(TherapyDataConversion.ConvertByteArrayToPTD(Log, StoredTherapyDataTypes.UDF).Sessions);

            var raw = new PatientTherapyDeviceDataRaw
            {
                StoredTherapyDataType = StoredTherapyDataTypes.UDF, RawTherapyData = Log, InteractionID = 42, TransportType = TransportTypes.File,
                SerialNumber = "s", ModelNumber = "m", DeviceFirmwareVersion = "f", ModemEncoreID = "e", DownloadIsSuspect = true
            };
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertByteArrayToPTD(raw);
            Assert.Single(ptd.Sessions);
            // The raw overload copies the interaction ID, transport, identifiers and suspect flag
            // onto the record.
            Assert.Equal((42L, TransportTypes.File, "s", "m", "f", "e", true),
                (ptd.DownloadInteractionID, ptd.TransportSource, ptd.SerialNumber, ptd.ModelNumber, ptd.DeviceFirmwareVersion, ptd.ModemEncoreID, ptd.IsSuspectData));

            // An undefined stored type throws a plain Exception from both overloads.
            Assert.Throws<Exception>(() => TherapyDataConversion.ConvertByteArrayToPTD(Log, (StoredTherapyDataTypes)7));
            raw.StoredTherapyDataType = (StoredTherapyDataTypes)7;
            Assert.Throws<Exception>(() => TherapyDataConversion.ConvertByteArrayToPTD(raw));
        }
    }
}
