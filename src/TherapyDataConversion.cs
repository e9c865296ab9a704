using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Common.Decoders;
using Zentevik.Obtedex.TherapyParsing.SmartCard.Decoders.SmartCardBlocks;
using Zentevik.Obtedex.TherapyParsing.UDF.Decoders;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    public static class TherapyDataConversion
    {
        /// <summary>
        /// Converts a parsed IDeviceDataFormat item in to a PTD
        /// </summary>
        /// <param name="ddf"></param>
        /// <returns></returns>
        public static DownloadInfo ConvertIDeviceDataFormatToTherapyDeviceData(IDeviceDataFormat ddf)
        {
            PatientTherapyDeviceData newPTD = null;
            DeviceDataSource devDataSource = DeviceDataSource.Unknown;
            SourceCategories devDataCategory = SourceCategories.Unknown;

            // Get the data source info.
            // This is a little convoluted, but it gets around the restriction that smart cards do not include a source.
            if (ddf is IDataSource)
            {
                // Downloads that do not implement IDataSource keep the Unknown source and
                // category; this is the path smart cards take.
                var dataSource = (ddf as IDataSource);
                devDataSource = dataSource.DataSource;
                devDataCategory = dataSource.DataSourceCategory;
            }

            // Initialize all the shared device settings
            newPTD = new PatientTherapyDeviceData(devDataCategory, devDataSource);

            // Convert the contents of the descendant class (can't pass descendants as base class params which is lame but must deal).
            var downloadInfo = new DownloadInfo();
            if (ddf != null)
            {
                if (ddf is SmartCardBase)
                {
                    var factory = new SmartCardFactory();
                    factory.Convert(newPTD, ddf);

                    // Questionnaires are read only from type-zero cards with a CDB. Other smart
                    // card types leave PatientQuestionnaires unset.
                    var smartCard = ddf as SmartCardTypeZero;
                    if (smartCard != null && smartCard.CDB != null)
                    {
                        // Get FOSQ's from the smartcard
                        downloadInfo.PatientQuestionnaires = smartCard.CDB.FOSQs;
                    }
                }
                else if (ddf is XMLDeviceDataDownload)
                {
                    // Convert XML Ecore objects in to the data source
                    var dd = (ddf as DeviceData);
                    var factory = new DeviceDataFactory(dd.ImportVersionType);
                    factory.Convert(newPTD, ddf);
                }
                else if (ddf is UDFDownload)
                {
                    // Convert UDF objects in to the data source
                    var udfdow = (ddf as UDFDownload);
                    // Unlike parsing, conversion builds this factory with null, not a version
                    // byte.
                    var factory = new UnifiedDeviceDataFormatFactory(null);
                    factory.Convert(newPTD, ddf);

                    // Only UDF downloads supply device diagnostics. Smart card and XML conversions
                    // leave them unset.
                    downloadInfo.PatientQuestionnaires = udfdow.Questionnaires;
                    downloadInfo.DeviceDiagnostics = udfdow.DeviceDiagnostics;
                }
            }

            downloadInfo.PTD = newPTD;
            return downloadInfo;
        }

        /// <summary>
        /// Integrates waveform data into the sessions of the therapy device data.
        /// </summary>
        /// <param name="ptd"></param>
        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            // This forwards to the factory, which merges waveform data into the PTD's sessions in
            // place.
            TherapyDeviceDataFactory.IntegrateWaveformDataIntoPTDSessions(ptd);
        }

        /// <summary>
        /// Converts a Byte[] array in to a TherapyDeviceData object
        /// </summary>
        /// <param name="therapyData"></param>
        /// <param name="therapyType"></param>
        /// <returns></returns>
        public static PatientTherapyDeviceData ConvertByteArrayToPTD(byte[] therapyData, StoredTherapyDataTypes therapyType)
        {
            PatientTherapyDeviceData ptd = null;

            switch (therapyType)
            {
                case StoredTherapyDataTypes.SmartCard:
                {
                    // Parse the Smart Card data into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseSmartCardData(therapyData);

                    // Validate the Smart Card data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var ddlSC = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = ddlSC.PTD;

                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                }
                    break;
                case StoredTherapyDataTypes.UDF:
                {
                    // Parse the UDF Binary data into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { therapyData }) as UDFDownload;

                    // Validate the UDF data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var ddlUdf = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = ddlUdf.PTD;

                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                }
                    break;
                case StoredTherapyDataTypes.Xml:
                {
                    var xmlDocument = new XmlDocument();

                    using (Stream stream = new MemoryStream(therapyData))
                    {
                        // The stream is freshly created over the array, so it is already at
                        // position 0. XmlDocument.Load throws on malformed XML, and that exception
                        // is not caught in this method.
                        stream.Seek(0, SeekOrigin.Begin);
                        xmlDocument.Load(stream);
                    }

                    // Parse the XML Encore Pro compliance XML into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseComplianceXML(xmlDocument) as XMLDeviceDataDownload;

                    // Validate the XML data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var ddlXml = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = ddlXml.PTD;

                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                    break;
                }
                default:
                    // Any data type not handled above is a hard error rather than a null result.
                    throw new Exception("Unexpected Stored Therapy Data Type: " + therapyType.ToString());
            }

            return ptd;
        }

        /// <summary>
        /// Converts a byte array of therapy data in to a PatientTherapyDeviceData object
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static PatientTherapyDeviceData ConvertByteArrayToPTD(PatientTherapyDeviceDataRaw rawData)
        {
            PatientTherapyDeviceData ptd = null;

            switch (rawData.StoredTherapyDataType)
            {
                case StoredTherapyDataTypes.SmartCard:
                {
                    // Parse the Smart Card data into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseSmartCardData(rawData.RawTherapyData);

                    // Validate the Smart Card data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var dlSCNew = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = dlSCNew.PTD;
                    // The identity and transport fields come from the stored raw record. They
                    // replace anything the conversion set, and they are copied before validation
                    // so the validator sees them.
                    ptd.DownloadInteractionID = rawData.InteractionID;
                    ptd.TransportSource = rawData.TransportType;
                    ptd.SerialNumber = rawData.SerialNumber;
                    ptd.ModelNumber = rawData.ModelNumber;
                    ptd.DeviceFirmwareVersion = rawData.DeviceFirmwareVersion;
                    ptd.ModemEncoreID = rawData.ModemEncoreID;
                    ptd.IsSuspectData = rawData.DownloadIsSuspect;

                    // Validate the PTD
                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                }
                    break;
                case StoredTherapyDataTypes.UDF:
                {
                    // Parse the UDF Binary data into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { rawData.RawTherapyData }) as UDFDownload;

                    // Validate the UDF data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var dlUDFNew = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = dlUDFNew.PTD;
                    ptd.DownloadInteractionID = rawData.InteractionID;
                    ptd.TransportSource = rawData.TransportType;
                    ptd.SerialNumber = rawData.SerialNumber;
                    ptd.ModelNumber = rawData.ModelNumber;
                    ptd.DeviceFirmwareVersion = rawData.DeviceFirmwareVersion;
                    ptd.ModemEncoreID = rawData.ModemEncoreID;
                    ptd.IsSuspectData = rawData.DownloadIsSuspect;

                    // Validate the PTD
                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                }
                    break;
                case StoredTherapyDataTypes.Xml:
                {
                    var xmlDocument = new XmlDocument();

                    using (Stream stream = new MemoryStream(rawData.RawTherapyData))
                    {
                        // Loading happens outside the parser's catch blocks, so malformed XML
                        // throws to the caller instead of producing null.
                        stream.Seek(0, SeekOrigin.Begin);
                        xmlDocument.Load(stream);
                    }

                    // Parse the XML Encore Pro compliance XML into IDeviceDataFormat
                    var iddf = TherapyDataParsing.ParseComplianceXML(xmlDocument) as XMLDeviceDataDownload;

                    // Validate the XML data
                    TherapyDataValidation.ValidateIDeviceDataFormat(iddf);

                    // Convert the IDeviceForm into a PatientTherapyDeviceData
                    var dlXmlNew = ConvertIDeviceDataFormatToTherapyDeviceData(iddf);
                    ptd = dlXmlNew.PTD;
                    ptd.DownloadInteractionID = rawData.InteractionID;
                    ptd.TransportSource = rawData.TransportType;
                    ptd.SerialNumber = rawData.SerialNumber;
                    ptd.ModelNumber = rawData.ModelNumber;
                    ptd.DeviceFirmwareVersion = rawData.DeviceFirmwareVersion;
                    ptd.ModemEncoreID = rawData.ModemEncoreID;
                    ptd.IsSuspectData = rawData.DownloadIsSuspect;

                    // Validate the PTD
                    TherapyDataValidation.ValidateTherapyDeviceData(ptd);
                    break;
                }
                default:
                    // An unknown stored type throws, matching the byte-array overload.
                    throw new Exception("Unexpected Stored Therapy Data Type: " + rawData.StoredTherapyDataType.ToString());
            }
            return ptd;
        }
    }
}
