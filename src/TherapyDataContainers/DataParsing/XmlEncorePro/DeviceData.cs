/*
 * Holds the sessions read from a compliance XML document. The base class records which import
 * version produced the data. The download reports itself as an Xml source in the Software
 * category, while UDF downloads are Device.
 */
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro
{
    public abstract class DeviceData
    {
        public DeviceDataFactory.ImportVersions ImportVersionType { get; set; }
    }

    /// <summary>
    /// The sessions of a compliance XML document.
    /// </summary>
    public class XMLDeviceDataDownload : DeviceData, IDeviceDataFormat, IDataSource
    {
        public XMLDeviceDataDownload()
        {
            // Created empty behind a private setter, so readers append sessions and the list is
            // never null.
            Sessions = new List<TherapySession>();
        }

        public DeviceDataSource DataSource
        {
            get { return DeviceDataSource.Xml; }
        }

        public SourceCategories DataSourceCategory
        {
            get { return SourceCategories.Software; }
        }

        public List<TherapySession> Sessions { get; private set; }
    }
}
