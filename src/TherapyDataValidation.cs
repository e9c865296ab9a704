using System.Collections.Generic;
using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Common.Interfaces;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Validation;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    public class TherapyDataValidation
    {
        /// <summary>
        /// Validates an IDeviceDataFormat item
        /// </summary>
        /// <param name="iddf"></param>
        /// <returns></returns>
        public static ValidationResults ValidateIDeviceDataFormat(IDeviceDataFormat iddf)
        {
            ValidationResults validationResults = null;

            // Only smart card and UDF downloads have validators here. Any other type, including
            // XML downloads and null, returns null.
            if (iddf is SmartCardBase)
            {
                ISmartCardValidator validator = new SmartCardValidator();
                return validator.Validate((SmartCardBase)iddf);
            }

            if (iddf is UDFDownload)
            {
                IUDFDownloadValidator validator = new UDFDownloadValidator();
                return validator.Validate((UDFDownload)iddf);
            }

            return validationResults;
        }

        /// <summary>
        /// Validates a therapy device data item
        /// </summary>
        /// <param name="tdd"></param>
        /// <returns></returns>
        public static ValidationResults ValidateTherapyDeviceData(PatientTherapyDeviceData tdd)
        {
            ITherapyDeviceDataValidator validator = new TherapyDeviceDataValidator();
            return validator.Validate(tdd);
        }

        public static bool HasFatalParsingErrors(ValidationResults validationResults)
        {
            // A null result set means no validation ran. It is treated as free of errors, not as a
            // failure.
            if (validationResults == null)
            {
                return false;
            }

            // Only results tagged with the Error severity count as fatal. Warnings are picked up
            // only by HasParsingErrors.
            var errors = validationResults.FindAll(TagFilter.Include, ParserValidationResultSeverity.Error.ToString());

            return Utility.Count(errors) > 0;
        }

        public static bool HasParsingErrors(ValidationResults validationResults)
        {
            if (validationResults == null)
            {
                return false;
            }

            var errors = validationResults.FindAll(TagFilter.Include, ParserValidationResultSeverity.Error.ToString());
            var warnings = validationResults.FindAll(TagFilter.Include, ParserValidationResultSeverity.Warning.ToString());

            return Utility.Count(errors) > 0 || Utility.Count(warnings) > 0;
        }

        /// <summary>
        /// Validate raw Compliance VIC90 data.
        /// </summary>
        /// <param name="complianceVIC">Unpacked Query Response data package.</param>
        /// <returns></returns>
        public static ValidationResults ValidateRawComplianceVIC90(ComplianceVIC90RawData complianceVIC)
        {
            ValidationResults validationResults = null;
            IComplianceVIC90RawDataValidator validator = new ComplianceVIC90RawDataValidator();
            validationResults = validator.Validate(complianceVIC);

            return validationResults;
        }
        /// <summary>
        /// Helper method to help filter down the raw data (UDF logs, list of bytes) for corrupt log data and prepares
        /// it in a way that the util can decipher. If the raw data holds a log that is corrupted then we will simply 
        /// replace the entire thing with one Epoch packet since it has all the encore log data that we are after. For
        /// data that is not corrupted we will simply pass that along to the UDF parsing utility.
        /// </summary>
        /// <param name="rawDeviceData"></param>
        /// <returns></returns>
        public static List<byte[]> FilterCorruptLogData(List<byte[]> rawDeviceData)
        {
            // Output order matches input order, because the parser concatenates these buffers in
            // sequence.
            var processedDeviceData = new List<byte[]>();
            foreach (var rawLog in rawDeviceData)
            {
                if (IsLogCorrupted(rawLog))
                {
                    // A corrupt log is not dropped. It becomes a single epoch packet stamped with
                    // the current time, carrying the corrupt bytes as its payload, so the list
                    // keeps one entry per input log.
                    var epochPacket = CreateEncorePacket(EncorePacket.EventEpochtime,
                                                         GetEpochTime(),
                                                         rawLog);

                   processedDeviceData.Add(epochPacket);
                }
                else
                {
                    processedDeviceData.Add(rawLog);
                }
            }
            return processedDeviceData;

        }

        /// <summary>
        /// Walks the packets of a log by their length fields and reports whether the log is corrupted.
        /// </summary>
        /// <param name="logFileBytes"></param>
        /// <returns></returns>
        private static bool IsLogCorrupted(byte[] logFileBytes)
        {
            // The offset is a uint, so the sums with packet lengths are compared against the array
            // length without going negative.
            uint offset = 0;
            try
            {
                while (offset < logFileBytes.Length)
                {
                    // The packet length is stored little endian in the two bytes after the first header byte
                    if (offset + 1 + 2 <= logFileBytes.Length)
                    {
                        // Reads the packet length from the bytes at offset+1 (low) and offset+2
                        // (high). For example, 0x1B 0x00 gives 27, so the next packet starts 27
                        // bytes later.
                        uint packetLength = (uint)(logFileBytes[offset + 2] << 8 | logFileBytes[offset + 1]);
                        // Any length under 7 counts as corrupt. This also keeps a zero length from
                        // leaving the offset unchanged and looping forever.
                        if (packetLength < 7)
                        {
                            return true;
                        }
                        offset += packetLength;
                    }
                    else
                    {
                        return true;
                    }
                }
                // A log is intact only if the last packet ends exactly at the end of the buffer.
                // Overrunning the end, or leaving trailing bytes too short for a length field,
                // marks it corrupt.
                return offset != logFileBytes.Length;
            }
            catch (System.IndexOutOfRangeException)
            {
                return true;
            }
        }

        private static uint GetEpochTime()
        {
            // Whole seconds since 1970-01-01, measured on the UTC clock. The fraction is truncated
            // by the cast to uint.
            var span = (System.DateTime.UtcNow - new System.DateTime(1970, 1, 1));
            return (uint)span.TotalSeconds;
        }

        private static byte[] CreateEncorePacket(EncorePacket ID, uint epochTime, byte[] payload)
        {
            ByteManipulator byteManipulator = new ByteManipulator(true);
            byte[] Header = new byte[16];
            byte[] dataFormatHeader = new byte[9];

            //HeaderLRC & checksum populated later, set to 0 for now
            Header[0] = 0x02;
            // The total packet length is the 16-byte header, the 9-byte data format header, the
            // payload and the 2-byte CRC. For example, a 100-byte payload gives 127.
            var packetLength = 25 + payload.Length + 2;
            // The length field is only two bytes wide. If the payload would push the total past
            // 65535, the payload is dropped and the packet shrinks to the fixed 27 bytes.
            if (packetLength > ushort.MaxValue)
            {
                packetLength = packetLength - payload.Length;
                System.Array.Resize(ref payload, 0);
            }

            var packetLengthBytes = byteManipulator.UintToTwoByte((uint)packetLength);
            packetLengthBytes.CopyTo(Header, 1);
            // Little Endian Major Minor version. Always 0x0000 0x0400
            Header[3] = 0x00;
            Header[4] = 0x04;
            Header[5] = 0x00;
            Header[6] = 0x04;
            //DeviceID 4 bytes long, always set to 0x00
            var devID = byteManipulator.UintToFourByte(0);
            devID.CopyTo(Header, 7);

            //Start Epoch Time. Seconds from 1970
            var startepochTime = byteManipulator.UintToFourByte(epochTime);
            startepochTime.CopyTo(Header, 11);

            // The header checksum covers only the first 15 header bytes, so every header field
            // must be written before this line.
            Header[15] = Checksum.Sum(Header, 15);

            dataFormatHeader[0] = (byte)ID;
            // The same epoch time goes into both the header and the data format header.
            startepochTime.CopyTo(dataFormatHeader, 1);

            var payloadLength = byteManipulator.UintToFourByte((uint)payload.Length);
            payloadLength.CopyTo(dataFormatHeader, 5);

            List<byte> packet = new List<byte>();
            packet.AddRange(Header);
            packet.AddRange(dataFormatHeader);
            packet.AddRange(payload);

            // The CRC covers everything after the 16-byte header: the data format header plus the
            // payload. It is appended last, so it sits outside its own range.
            var checkSum = byteManipulator.UintToTwoByte(Checksum.CRC16(packet, Header.Length, packet.Count - Header.Length));
            packet.AddRange(checkSum);

            return packet.ToArray();

        }
    }
}
