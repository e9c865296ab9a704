/*
 * Covers the compliance XML path from document to download, from download to PTD, and from stored
 * bytes to PTD. Nights holds two sessions of 25200 and 60 seconds, which are expected as 7 hours
 * and 1 minute in document order. Malformed documents make ParseComplianceXML return null instead
 * of throwing.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace TherapyParsing.Tests
{
    public class ComplianceXmlTests
    {
        private const string Nights = "<DeviceData><Session StartTime=\"2026-11-02T22:15:00Z\" Duration=\"25200\"/><Session StartTime=\"2026-11-03T23:00:00Z\" Duration=\"60\"/></DeviceData>";

        private static XmlDocument Document(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        [Fact]
        public void DocumentGivesItsSessions()
        {
            var download = (XMLDeviceDataDownload)TherapyDataParsing.ParseComplianceXML(Document(Nights));

            // Version1 is the only ImportVersions member, so every download carries it.
            Assert.Equal(DeviceDataFactory.ImportVersions.Version1, download.ImportVersionType);
            Assert.Equal(new[] { (new DateTime(2026, 11, 2, 22, 15, 0, DateTimeKind.Utc), TimeSpan.FromHours(7)), (new DateTime(2026, 11, 3, 23, 0, 0, DateTimeKind.Utc), TimeSpan.FromMinutes(1)) },
                download.Sessions.Select(session => (session.StartTime, session.Duration)));
        }

        /// <summary>
        /// The three rows are a wrong root name, a missing Duration and an unreadable StartTime. In
        /// each case Create throws XMLImportException, and the parse call answers with null.
        /// </summary>
        [Theory]
        [InlineData("<Compliance><Session StartTime=\"2026-11-02T22:15:00Z\" Duration=\"60\"/></Compliance>")]
        [InlineData("<DeviceData><Session StartTime=\"2026-11-02T22:15:00Z\"/></DeviceData>")]
        [InlineData("<DeviceData><Session StartTime=\"last night\" Duration=\"60\"/></DeviceData>")]
        public void MalformedDocumentsGiveNull(string xml)
        {
            Assert.Null(TherapyDataParsing.ParseComplianceXML(Document(xml)));
        }

        [Fact]
        public void DocumentBecomesASoftwareRecord()
        {
            // Conversion marks the PTD as an Xml source in the Software category and keeps both
            // sessions.
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseComplianceXML(Document(Nights))).PTD;

            Assert.Equal((DeviceDataSource.Xml, SourceCategories.Software, 2), (ptd.DataSource, ptd.SourceCategory, ptd.Sessions.Count));
        }

        [Fact]
        public void StoredXmlBecomesARecord()
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Nights);
            Assert.Equal(2, TherapyDataConversion.ConvertByteArrayToPTD(bytes, StoredTherapyDataTypes.Xml).Sessions.Count);
            // The raw-record overload carries InteractionID through to DownloadInteractionID, so 7
            // in gives 7L out.
            var raw = new PatientTherapyDeviceDataRaw { StoredTherapyDataType = StoredTherapyDataTypes.Xml, RawTherapyData = bytes, InteractionID = 7 };
            PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertByteArrayToPTD(raw);
            Assert.Equal((2, 7L), (ptd.Sessions.Count, ptd.DownloadInteractionID));

            // Bytes that are not XML throw XmlException out of ConvertByteArrayToPTD, unlike
            // ParseComplianceXML, which gives null.
            Assert.Throws<XmlException>(() => TherapyDataConversion.ConvertByteArrayToPTD(new byte[] { 1, 2, 3 }, StoredTherapyDataTypes.Xml));
        }
    }
}
