/*
 * Turns a compliance XML document into an XMLDeviceDataDownload stamped with the constructor's
 * import version, and later copies its sessions into a PTD. Create rejects a wrong root, then
 * reads every Session element in turn. One unreadable session aborts the whole document with
 * XMLImportException. Convert accepts only a download that Create produced, because it casts to
 * XMLDeviceDataDownload.
 */
using System;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    /// <summary>
    /// Reads compliance XML: a DeviceData root holding one Session element a session, with its
    /// StartTime in ISO 8601 UTC and its Duration in whole seconds.
    /// </summary>
    public class DeviceDataFactory
    {
        public enum ImportVersions
        {
            Version1
        }

        private readonly ImportVersions importVersion;

        public DeviceDataFactory(ImportVersions importVersion)
        {
            this.importVersion = importVersion;
        }

        public DeviceData Create(XmlDocument document)
        {
            XmlElement root = document.DocumentElement;
            // A missing root, or a root with any other name such as Compliance, is refused before
            // any session is read.
            if (root == null || root.Name != "DeviceData")
            {
                throw new XMLImportException("The compliance XML has no DeviceData root");
            }

            var download = new XMLDeviceDataDownload { ImportVersionType = importVersion };
            foreach (XmlElement element in root.GetElementsByTagName("Session"))
            {
                try
                {
                    // A missing attribute reads as an empty string, which XmlConvert rejects with
                    // FormatException, so a missing Duration fails the same way as a bad
                    // StartTime. Duration 25200 becomes 7 hours.
                    download.Sessions.Add(new TherapySession
                    {
                        StartTime = XmlConvert.ToDateTime(element.GetAttribute("StartTime"), XmlDateTimeSerializationMode.Utc),
                        Duration = TimeSpan.FromSeconds(XmlConvert.ToUInt32(element.GetAttribute("Duration")))
                    });
                }
                catch (FormatException)
                {
                    throw new XMLImportException("Unreadable session: " + element.OuterXml);
                }
            }
            return download;
        }

        public void Convert(PatientTherapyDeviceData ptd, IDeviceDataFormat ddf)
        {
            // AddRange appends, so sessions already in the PTD stay. Passing any other
            // IDeviceDataFormat throws InvalidCastException.
            ptd.Sessions.AddRange(((XMLDeviceDataDownload)ddf).Sessions);
        }
    }
}
