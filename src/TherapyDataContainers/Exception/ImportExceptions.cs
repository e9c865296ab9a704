namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>
    /// Smart card data that does not follow the card format.
    /// </summary>
    public class InvalidSmartcardFormatException : System.Exception
    {
        public InvalidSmartcardFormatException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A compliance XML document that does not follow the import format.
    /// </summary>
    public class XMLImportException : System.Exception
    {
        public XMLImportException(string message) : base(message)
        {
        }
    }
}
