using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv1;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.UDF.Decoders
{
    /// <summary>
    /// Reads UDF packets: [0] major version, [1..2] packet length, [3] message type, then
    /// - data packets (type 0): the rest of a 16-byte header, its checksum at [15], a 9-byte data
    ///   format header (packet type, time, payload length), the payload and a CRC16 of all after
    ///   the 16-byte header;
    /// - config responses (types 4 get, 6 set): family, FCV, the header checksum at [6], the
    ///   payload (config ID, then its data) and its CRC16 (v1, v2) or CRC32 (v3).
    /// </summary>
    public class UnifiedDeviceDataFormatFactory
    {
        private const int ConfigHeaderLength = 7;
        private const int DataHeaderLength = 16;
        private const int DataFormatHeaderLength = 9;
        private const byte DataMessageType = 0;
        private const byte GetConfigResponseType = 4;
        private const byte SetConfigResponseType = 6;

        /// <summary>
        /// The Parser diagnostic code that marks a corrupted log.
        /// </summary>
        private const int CorruptedLogCode = 1;

        public UnifiedDeviceDataFormatFactory(byte? majorVersion)
        {
            Initialized = IsKnownVersion(majorVersion);
        }

        /// <summary>
        /// True for major versions 1 to 3.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Walks the packets by their length fields. A length that is too short or runs past the
        /// data ends the walk, and the rest is one invalid packet.
        /// </summary>
        public UDFDownload Create(byte[] data)
        {
            var download = new UDFDownload();
            int offset = 0;
            while (offset < data.Length)
            {
                int length = offset + 3 <= data.Length ? BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset + 1)) : 0;
                if (length < ConfigHeaderLength || offset + length > data.Length)
                {
                    download.InvalidPackets.Add(data.AsSpan(offset).ToArray());
                    break;
                }

                byte[] packet = data.AsSpan(offset, length).ToArray();
                if (!ReadPacket(packet, download))
                {
                    download.InvalidPackets.Add(packet);
                }
                offset += length;
            }
            return download;
        }

        /// <summary>
        /// Adds a session for each session packet and a waveform for each waveform packet.
        /// </summary>
        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            foreach (UDFPacket packet in ((UDFDownload)ddf).ValidPackets)
            {
                if (packet.PacketType == EncorePacket.TherapySession)
                {
                    ptd.Sessions.Add(new TherapySession { StartTime = packet.Time, Duration = TimeSpan.FromSeconds(BinaryPrimitives.ReadUInt32LittleEndian(packet.Payload)) });
                }
                else if (packet.PacketType == EncorePacket.Waveform)
                {
                    ptd.Waveforms.Add(new Waveform { StartTime = packet.Time, Samples = packet.Payload });
                }
            }
        }

        /// <summary>
        /// The bytes of the valid packets, in order, without the waveform packets.
        /// </summary>
        public List<byte> FilterUDFDownToEssentialTherapyData(UDFDownload udfDownload)
        {
            return udfDownload.ValidPackets.Where(packet => packet.PacketType != EncorePacket.Waveform).SelectMany(packet => packet.RawData).ToList();
        }

        private static bool IsKnownVersion(byte? majorVersion)
        {
            return majorVersion >= 1 && majorVersion <= 3;
        }

        private static bool ReadPacket(byte[] packet, UDFDownload download)
        {
            if (!IsKnownVersion(packet[0]))
            {
                return false;
            }

            switch (packet[3])
            {
                case DataMessageType:
                    return ReadDataPacket(packet, download);
                case GetConfigResponseType:
                case SetConfigResponseType:
                    return ReadConfigResponse(packet, download);
                default:
                    return false;
            }
        }

        private static bool ReadDataPacket(byte[] packet, UDFDownload download)
        {
            int payloadLength = packet.Length - DataHeaderLength - DataFormatHeaderLength - 2;
            if (payloadLength < 0
                || Checksum.Sum(packet, DataHeaderLength - 1) != packet[DataHeaderLength - 1]
                || BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(21)) != payloadLength
                || Checksum.CRC16(packet, DataHeaderLength, packet.Length - DataHeaderLength - 2) != BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(packet.Length - 2)))
            {
                return false;
            }

            var udfPacket = new UDFPacket
            {
                MajorVersion = packet[0],
                PacketType = (EncorePacket)packet[16],
                Time = DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadUInt32LittleEndian(packet.AsSpan(17))).UtcDateTime,
                Payload = packet.AsSpan(DataHeaderLength + DataFormatHeaderLength, payloadLength).ToArray(),
                RawData = packet
            };

            switch (udfPacket.PacketType)
            {
                case EncorePacket.EventEpochtime:
                    // Only a corrupted log, carried along by FilterCorruptLogData, fills an epoch packet.
                    if (payloadLength > 0)
                    {
                        download.DeviceDiagnostics.Add(new DeviceDiagnostic { Category = DeviceDiagnosticCategory.Parser, Code = CorruptedLogCode });
                    }
                    break;
                case EncorePacket.TherapySession:
                    if (payloadLength != 4)
                    {
                        return false;
                    }
                    break;
                case EncorePacket.Questionnaire:
                    download.Questionnaires.Add(new PatientQuestionnaire { Date = udfPacket.Time, Answers = udfPacket.Payload });
                    break;
                case EncorePacket.DeviceDiagnostic:
                    if (payloadLength != 2)
                    {
                        return false;
                    }
                    download.DeviceDiagnostics.Add(new DeviceDiagnostic { Category = DeviceDiagnosticCategory.Device, Code = BinaryPrimitives.ReadUInt16LittleEndian(udfPacket.Payload) });
                    break;
            }

            download.ValidPackets.Add(udfPacket);
            return true;
        }

        private static bool ReadConfigResponse(byte[] packet, UDFDownload download)
        {
            int crcLength = packet[0] == 3 ? 4 : 2;
            int payloadLength = packet.Length - ConfigHeaderLength - crcLength;
            if (payloadLength < 1 || Checksum.Sum(packet, ConfigHeaderLength - 1) != packet[ConfigHeaderLength - 1])
            {
                return false;
            }

            ReadOnlySpan<byte> storedCRC = packet.AsSpan(packet.Length - crcLength);
            bool goodCRC = crcLength == 4
                ? Crc32.ComputeCRC(packet, ConfigHeaderLength, payloadLength) == BinaryPrimitives.ReadUInt32LittleEndian(storedCRC)
                : Checksum.CRC16(packet, ConfigHeaderLength, payloadLength) == BinaryPrimitives.ReadUInt16LittleEndian(storedCRC);
            if (!goodCRC)
            {
                return false;
            }

            if (packet[3] == SetConfigResponseType)
            {
                // One status byte after the config ID; values past UnknownError read as UnknownError.
                if (payloadLength != 2)
                {
                    return false;
                }
                download.ConfigPayloads.Add(new UDFSetConfigResponse { ConfigStatus = (ConfigStatusType)Math.Min(packet[8], (byte)ConfigStatusType.UnknownError) });
                return true;
            }

            // A get response for config ID 1: the APN, user name and password, each ended by a zero byte.
            string[] fields = Encoding.ASCII.GetString(packet, ConfigHeaderLength + 1, payloadLength - 1).Split('\0');
            if (packet[ConfigHeaderLength] != UDFv1ModemFCV0ConfigID1.ConfigID || fields.Length != 4 || fields[3].Length != 0)
            {
                return false;
            }
            download.ConfigPayloads.Add(new UDFv1ModemFCV0ConfigID1 { AccessPointName = fields[0], Username = fields[1], Password = fields[2] });
            return true;
        }
    }
}
