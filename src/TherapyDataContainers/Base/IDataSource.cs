namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// A download that knows where its data came from.
    /// </summary>
    public interface IDataSource
    {
        DeviceDataSource DataSource { get; }

        SourceCategories DataSourceCategory { get; }
    }

    public enum DeviceDataSource
    {
        Unknown,
        UDF,
        Xml
    }

    public enum SourceCategories
    {
        Unknown,
        Device,
        Software
    }
}
