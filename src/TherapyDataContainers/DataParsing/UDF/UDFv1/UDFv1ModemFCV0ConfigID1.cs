namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv1
{
    /// <summary>
    /// Config ID 1 of the modem, FCV 0: its access point and log-in.
    /// </summary>
    public class UDFv1ModemFCV0ConfigID1 : UDFConfigPayload
    {
        public const byte ConfigID = 1;

        public string AccessPointName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    public class UDFv1ModemFCV0SetConfigRequestID1 : UDFv1ModemFCV0ConfigID1
    {
    }
}
