/*
 * Holds what the UDF reader gathers from one byte stream: valid data packets with their decoded
 * fields, the bytes of packets that failed checks, config responses, diagnostics and
 * questionnaires. A download always reports itself as a UDF device source. UDFPacket keeps both
 * the payload and the whole packet, so converters can read the payload while the filter re-emits
 * packets byte for byte. UDFParsingReturnStatus carries a full parse's outcome with both
 * validation results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF
{
    /// <summary>
    /// The packets of a parsed UDF device log or config message.
    /// </summary>
    public class UDFDownload : IDeviceDataFormat, IDataSource
    {
        public UDFDownload()
        {
            // Every list starts empty behind a private setter, so the reader appends in place and
            // consumers never see null.
            ValidPackets = new List<UDFPacket>();
            InvalidPackets = new List<byte[]>();
            ConfigPayloads = new List<UDFConfigPayload>();
            DeviceDiagnostics = new List<DeviceDiagnostic>();
            Questionnaires = new List<PatientQuestionnaire>();
        }

        public DeviceDataSource DataSource
        {
            get { return DeviceDataSource.UDF; }
        }

        public SourceCategories DataSourceCategory
        {
            get { return SourceCategories.Device; }
        }

        public List<UDFPacket> ValidPackets { get; private set; }

        /// <summary>
        /// Each entry is a packet's bytes as cut by its length field, or the whole rest of the
        /// stream when the length could not be trusted.
        /// </summary>
        public List<byte[]> InvalidPackets { get; private set; }

        public List<UDFConfigPayload> ConfigPayloads { get; private set; }

        public List<DeviceDiagnostic> DeviceDiagnostics { get; private set; }

        public List<PatientQuestionnaire> Questionnaires { get; private set; }
    }

    /// <summary>
    /// One good data packet.
    /// </summary>
    public class UDFPacket
    {
        /// <summary>
        /// Copied from the packet's first byte, which the reader accepts only from 1 to 3.
        /// </summary>
        public byte MajorVersion { get; set; }

        public EncorePacket PacketType { get; set; }

        /// <summary>
        /// UTC, from the Unix seconds in the data format header.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The bytes between the 9-byte data format header and the trailing CRC16.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// The packet's bytes.
        /// </summary>
        public byte[] RawData { get; set; }
    }

    /// <summary>
    /// The values match the type byte at offset 16 of a data packet. A byte outside these still
    /// casts to this type, and the packet is kept.
    /// </summary>
    public enum EncorePacket : byte
    {
        EventEpochtime = 1,
        TherapySession = 2,
        Waveform = 3,
        Questionnaire = 4,
        DeviceDiagnostic = 5
    }

    public class DeviceDiagnostic
    {
        /// <summary>
        /// Device marks codes the device sent in a diagnostic packet, and Parser marks codes the
        /// reader raised itself.
        /// </summary>
        public DeviceDiagnosticCategory Category { get; set; }

        public int Code { get; set; }
    }

    public enum DeviceDiagnosticCategory
    {
        Device,
        Parser
    }

    public enum UDFParserErrorType
    {
        /// <summary>
        /// Utility.ConvertEnumToString returns these descriptions as the error text.
        /// </summary>
        [Description("The UDF data could not be parsed")]
        InvalidUDF,
        [Description("A UDF packet is invalid")]
        InvalidPacket
    }

    public enum UDFParsingStatus
    {
        Unknown,
        Success,
        PartialSuccess,
        Success_NoPTDData,
        Failed_UDF
    }

    /// <summary>
    /// What ParseUDFDeviceLogToPTD found: the status, the download, the converted record and the
    /// results of both validations.
    /// </summary>
    public class UDFParsingReturnStatus
    {
        public UDFParsingStatus Status { get; set; }

        public UDFDownload UDFDownloadData { get; set; }

        public DownloadInfo Download { get; set; }

        public ValidationResults UDFValidationResults { get; set; }

        public ValidationResults PTDValidationResults { get; set; }
    }
}
