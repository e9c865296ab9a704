using System;
using System.Collections.Generic;
using System.Linq;
using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.SmartCard.Decoders.SmartCardBlocks;
using Zentevik.Obtedex.TherapyParsing.UDF.Decoders;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    public class TherapyDataParsing
    {
        /// <summary>
        /// Parses the data from a Byte[] array in to an IDeviceDataFormat object
        /// </summary>
        /// <param name="data">Therapy Data in parser-ready form</param>
        /// <returns>Returns a IDeviceDataFormat object or null on a smartcard</returns>
        public static IDeviceDataFormat ParseSmartCardData(byte[] data)
        {
            IDeviceDataFormat dow = null;

            try
            {
                // Every parse exception is swallowed, so callers see only null for unreadable card
                // data.
                dow = SmartCardFactory.Create(data);
            }
            catch (InvalidSmartcardFormatException)
            {
            }
            catch (Exception)
            {
            }

            return dow;
        }

        /// <summary>
        /// Parses the data from a list of Byte[] arrays, with each array representing one packet, in to an IDeviceDataFormat object.
        /// Corrupt logs are replaced by an epoch packet before parsing.
        /// The list is simply the list of binary packets extracted from the full Smart Card number (e.g. "S621U7X5W4KWYRX7F4D6T6QX3Y4" or "S621U7X5W4KWYRX7F4D6T6QX2[]")
        /// </summary>
        /// <param name="buffers">Binary packets extracted from a Smart Card number</param>
        /// <returns>IDevicedDataFormat object for the first successful parse, or null</returns>
        public static IDeviceDataFormat ParseUDFDeviceLog(List<byte[]> buffers)
        {
            IDeviceDataFormat dow = null;

            try
            {
                // Corrupt logs are swapped for epoch packets before the buffers are joined into
                // one array. This way a bad log cannot throw off the packet boundaries of the logs
                // after it.
                byte[] data = TherapyDataValidation.FilterCorruptLogData(buffers).SelectMany(arr => arr).ToArray();

                // UDF Packets require at least the following fields: HeaderChecksum, MajorVersion, MinorVersion, PacketType, PacketLength, PacketData.
                // The full UDF packet is at least 24 bytes long, so a minimum UDF data length is 6 bytes
                if (data.Length >= 6)
                {
                    // Create Binary Parser object
                    var factory = new UnifiedDeviceDataFormatFactory(data[0]);

                    if (factory.Initialized)
                    {
                        // Convert the binary data to a series of UDF packets
                        dow = factory.Create(data);
                    }
                }
            }
            catch (Exception)
            {
            }

            return dow;
        }

        /// <summary>
        /// Parses the data from a list of Byte[] arrays, with each array representing one packet, in to an IDeviceDataFormat object
        /// and converts it in to a PTD.
        /// The list is simply the list of binary packets extracted from the full Smart Card number (e.g. "S621U7X5W4KWYRX7F4D6T6QX3Y4" or "S621U7X5W4KWYRX7F4D6T6QX2[]")
        /// </summary>
        /// <param name="buffers">Binary packets extracted from a Smart Card number</param>
        /// <param name="serialNumber">serialNumber to use for the PTD in the download</param>
        /// <param name="modelNumber">modelNumber to use for the PTD in the download</param>
        /// <param name="deviceFirmwareVersion">deviceFirmwareVersion to use for the PTD in the download</param>
        /// <param name="modemEncoreID">modemEncoreID to use for the PTD in the download</param>
        /// <param name="transportType">transportType to use for the PTD in the download</param>
        /// <returns>The parsing status together with the parsed download and validation results</returns>
        public static UDFParsingReturnStatus ParseUDFDeviceLogToPTD(List<byte[]> buffers, 
                                                                    string serialNumber,
                                                                    string modelNumber,
                                                                    string deviceFirmwareVersion,
                                                                    string modemEncoreID,
                                                                    TransportTypes transportType)
        {
            UDFParsingReturnStatus udfParsingReturnStatus = new UDFParsingReturnStatus();

            // udfValidationResults object will contains all the EL validation results from the UDF (download) validation
            ValidationResults udfValidationResults = null;

            // ptdValidationResults object will contains all the EL validation results from the PTD validation
            ValidationResults ptdValidationResults = null;

            // A flag for when the return status of a report needs to be changed
            UDFParsingStatus udfParsingStatus = UDFParsingStatus.Unknown;

            var udf = TherapyDataParsing.ParseUDFDeviceLog(buffers) as UDFDownload;

            udfParsingReturnStatus.UDFDownloadData = udf;

            // When parsing returns null, a synthetic Error result is added. HasFatalParsingErrors
            // then returns true, so the block below never reads packets from a null download.
            if (udf == null)
            {
                // Create a ValidationResult for our error
                udfValidationResults = new ValidationResults();
                udfValidationResults.AddResult(new Microsoft.Practices.EnterpriseLibrary.Validation.ValidationResult(
                    Utility.ConvertEnumToString(UDFParserErrorType.InvalidUDF),
                    null,
                    UDFParserErrorType.InvalidUDF.ToString(),
                    ParserValidationResultSeverity.Error.ToString(),
                    null
                    ));

                // This status survives to the end, because the success branches below are skipped
                // whenever fatal errors exist.
                udfParsingStatus = UDFParsingStatus.Failed_UDF;
            }
            else
            {
                // Validate the UDF data
                udfValidationResults = TherapyDataValidation.ValidateIDeviceDataFormat(udf);
            }

            // Store udfValidationResults object from UDF download validation
            udfParsingReturnStatus.UDFValidationResults = udfValidationResults;

            // If we were able to parse the binary data into a UDFDownload object
            if (!TherapyDataValidation.HasFatalParsingErrors(udfValidationResults))
            {
                // A download with no valid packets is only a clean "no data" result if nothing was
                // rejected and the parser flagged no corrupted log. Otherwise it counts as a
                // failed parse.
                if(udf.ValidPackets.Count == 0)
                {
                    if (udf.InvalidPackets.Count == 0 && !ContainsCorruptedData(udf))
                    {
                        udfParsingStatus = UDFParsingStatus.Success_NoPTDData;
                    }
                    else
                    {
                        udfParsingStatus = UDFParsingStatus.Failed_UDF;
                    }
                }
                else
                {
                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    DownloadInfo dlInfo = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(udf);
                    PatientTherapyDeviceData ptd = dlInfo.PTD;

                    // Update PTD with device info                
                    ptd.SerialNumber = serialNumber;
                    // The caller's device identity overwrites whatever the conversion filled in.
                    ptd.ModelNumber = modelNumber;
                    ptd.DeviceFirmwareVersion = deviceFirmwareVersion;
                    ptd.ModemEncoreID = modemEncoreID;
                    ptd.TransportSource = transportType;

                    // Waveform data is merged into the sessions before PTD validation, so the
                    // validator sees the merged sessions.
                    TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);

                    // Store download info object from UDF download conversion
                    udfParsingReturnStatus.Download = dlInfo;

                    // Validate the PTD
                    ptdValidationResults = TherapyDataValidation.ValidateTherapyDeviceData(ptd);

                    // Store udfValidationResults object from PTD validation
                    udfParsingReturnStatus.PTDValidationResults = ptdValidationResults;

                    // Check if PTD is valid and if the summaries and session collections are populated
                    // Note: validation of whether the PTD is null has occurred in the validation stage
                    if (ptd.Sessions != null && ptd.Sessions.Count > 0)
                    {
                        // Full success needs sessions, no invalid packets, a valid PTD and no
                        // corrupted-log diagnostic. Sessions with any of those problems give a
                        // partial success.
                        if (udf.InvalidPackets.Count == 0 && ptdValidationResults.IsValid && !ContainsCorruptedData(udf))
                        {
                            udfParsingStatus = UDFParsingStatus.Success;
                        }
                        else
                        {
                            udfParsingStatus = UDFParsingStatus.PartialSuccess;
                        }
                    }
                    else if (udf.InvalidPackets.Count == 0 && ptdValidationResults.IsValid && !ContainsCorruptedData(udf))
                    {
                        udfParsingStatus = UDFParsingStatus.Success_NoPTDData;
                    }
                    else
                    {
                        udfParsingStatus = UDFParsingStatus.Failed_UDF;
                    }
                }
            }
            udfParsingReturnStatus.Status = udfParsingStatus;

            return udfParsingReturnStatus;
        }

        /// <summary>
        /// DEPRECATED - Parses the data from a Byte[] array in to an IDeviceDataFormat object
        /// </summary>
        /// <param name="data">Therapy Data in parser-ready form</param>
        /// <returns>IDevicedDataFormat object for the first successful parse, or null</returns>
        [Obsolete("ParseUDFDeviceLog(byte[]) is deprecated. Use ParseUDFDeviceLog(List<byte[]>) instead for proper handling of corrupt logs.")]
        public static IDeviceDataFormat ParseUDFDeviceLog(byte[] data)
        {
            IDeviceDataFormat dow = null;

            try
            {
                // UDF Packets require at least the following fields: HeaderChecksum, MajorVersion, MinorVersion, PacketType, PacketLength, PacketData.
                // The full UDF packet is at least 24 bytes long, so a minimum UDF data length is 6 bytes
                if (data.Length >= 6)
                {
                    // Create Binary Parser object
                    var factory = new UnifiedDeviceDataFormatFactory(data[0]);

                    if (factory.Initialized)
                    {
                        // Convert the binary data to a series of UDF packets
                        dow = factory.Create(data);
                    }
                }
            }
            catch (Exception)
            {
            }
            
            return dow;
        }

        /// <summary>
        /// Filters the UDF object to only include essential therapy data.
        /// </summary>
        /// <param name="udfDownload"> The UDF object returned from a UDF (*.edf) file.</param>
        /// <returns>Returns a byte stream containing essential therapy data from the UDF object.</returns>
        public static List<byte> FilterUDFDownToEssentialTherapyData(UDFDownload udfDownload)
        {
            var udfData = new List<byte>();
            try
            {
                if (udfDownload.ValidPackets != null && udfDownload.ValidPackets.Count > 0)
                {
                    // Filter UDF to only contain essential therapy data
                    var dataPacket = udfDownload.ValidPackets[0];
                    var factory = new UnifiedDeviceDataFormatFactory((byte)dataPacket.MajorVersion);
                    if (factory.Initialized)
                    {
                        udfData = factory.FilterUDFDownToEssentialTherapyData(udfDownload);
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return udfData;
        }

        /// <summary>
        /// Parses the data from an XmlDocument in to an IDeviceDataFormat object
        /// </summary>
        /// <param name="download">Therapy Data in parser-ready form</param>
        /// <returns>Returns a IDeviceDataFormat object or null</returns>
        public static IDeviceDataFormat ParseComplianceXML(System.Xml.XmlDocument download)
        {
            IDeviceDataFormat dow = null;

            try
            {
                // The XML factory is always built for Version1 here. A document that is not an
                // XMLDeviceDataDownload comes back as null from the cast.
                var factory = new DeviceDataFactory(DeviceDataFactory.ImportVersions.Version1);
                dow = factory.Create(download) as XMLDeviceDataDownload;
            }
            catch (XMLImportException)
            {
            }
            catch (Exception)
            {
            }

            return dow;
        }

        // Private Methods
        private static bool ContainsCorruptedData(UDFDownload udfDownload)
        {
            if (udfDownload.DeviceDiagnostics != null)
            {
                foreach (DeviceDiagnostic deviceDiagnostic in udfDownload.DeviceDiagnostics)
                {
                    // A Parser-category diagnostic with code 1 is what marks a download as having
                    // corrupted data. One match is enough.
                    if (deviceDiagnostic.Category == DeviceDiagnosticCategory.Parser &&
                        deviceDiagnostic.Code == 1)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Private Constants
        private const string SETTINGS_ATTRIBUTE_MODE = "Mode";
        private const string SETTINGS_ATTRIBUTE_MASK_REMINDER_TEXT = "MaskReminderText";
        private const string SETTINGS_ATTRIBUTE_MASK_REMINDER_PERIOD = "MaskReminderPeriod";
    }
}
