/*
 * Defines the common therapy record that each source's converter fills: device identity,
 * transport, sessions, and waveforms not yet placed in a session. It also defines the raw stored
 * form and the download wrapper. Converters add to the record's lists, and
 * IntegrateWaveformDataIntoPTDSessions later moves each waveform into the first session whose span
 * holds its start. The source category and data source are fixed when the record is made.
 */
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// Marks every parsed download.
    /// </summary>
    public interface IDeviceDataFormat
    {
    }

    /// <summary>
    /// One therapy record (PTD), whatever the source of its data.
    /// </summary>
    public class PatientTherapyDeviceData
    {
        /// <summary>
        /// The source pair cannot change after construction; both lists start empty and are filled
        /// in place.
        /// </summary>
        public PatientTherapyDeviceData(SourceCategories sourceCategory, DeviceDataSource dataSource)
        {
            SourceCategory = sourceCategory;
            DataSource = dataSource;
            Sessions = new List<TherapySession>();
            Waveforms = new List<Waveform>();
        }

        public SourceCategories SourceCategory { get; private set; }

        public DeviceDataSource DataSource { get; private set; }

        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public string ModemEncoreID { get; set; }

        public TransportTypes TransportSource { get; set; }

        public long DownloadInteractionID { get; set; }

        public bool IsSuspectData { get; set; }

        public List<TherapySession> Sessions { get; private set; }

        /// <summary>
        /// Waveform data not merged into a session yet.
        /// </summary>
        public List<Waveform> Waveforms { get; private set; }
    }

    public class TherapySession
    {
        public TherapySession()
        {
            Waveforms = new List<Waveform>();
        }

        /// <summary>
        /// UTC.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// A session covers StartTime up to, but not including, StartTime + Duration. A waveform
        /// starting exactly at the end is not placed in that session.
        /// </summary>
        public TimeSpan Duration { get; set; }

        public List<Waveform> Waveforms { get; private set; }
    }

    public class Waveform
    {
        /// <summary>
        /// Matched against session spans to place the waveform; UDF waveforms take the packet time,
        /// which is UTC.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The UDF packet payload, kept as is.
        /// </summary>
        public byte[] Samples { get; set; }
    }

    public class PatientQuestionnaire
    {
        public DateTime Date { get; set; }

        /// <summary>
        /// For smart card FOSQs this holds as many bytes as the record's count byte; for UDF
        /// questionnaires it holds the whole packet payload.
        /// </summary>
        public byte[] Answers { get; set; }
    }

    /// <summary>
    /// A converted download: the PTD and what came with it.
    /// </summary>
    public class DownloadInfo
    {
        public PatientTherapyDeviceData PTD { get; set; }

        public List<PatientQuestionnaire> PatientQuestionnaires { get; set; }

        public List<DeviceDiagnostic> DeviceDiagnostics { get; set; }
    }

    /// <summary>
    /// Therapy data as stored, with the identity of its download.
    /// </summary>
    public class PatientTherapyDeviceDataRaw
    {
        /// <summary>
        /// Says which reader the raw bytes need.
        /// </summary>
        public StoredTherapyDataTypes StoredTherapyDataType { get; set; }

        public byte[] RawTherapyData { get; set; }

        public long InteractionID { get; set; }

        public TransportTypes TransportType { get; set; }

        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public string ModemEncoreID { get; set; }

        public bool DownloadIsSuspect { get; set; }
    }

    public enum TransportTypes
    {
        Unknown,
        Modem,
        SmartCard,
        File
    }

    /// <summary>
    /// The example program parses these names from its command line, so they form part of its usage
    /// text.
    /// </summary>
    public enum StoredTherapyDataTypes
    {
        SmartCard,
        UDF,
        Xml
    }
}
