namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>
    /// The tag of a parser validation result.
    /// </summary>
    public enum ParserValidationResultSeverity
    {
        Error,
        Warning
    }
}
