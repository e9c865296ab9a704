namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF
{
    /// <summary>
    /// The payload of a UDF config message.
    /// </summary>
    public abstract class UDFConfigPayload
    {
    }

    public class UDFSetConfigResponse : UDFConfigPayload
    {
        public ConfigStatusType ConfigStatus { get; set; }
    }

    public enum ConfigStatusType
    {
        Success = 0,
        InvalidConfigID = 1,
        InvalidPayload = 2,
        UnknownError = 3
    }
}
