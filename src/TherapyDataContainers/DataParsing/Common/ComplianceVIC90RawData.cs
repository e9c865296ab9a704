/*
 * Holds the four figures read from a VIC90 code and the statuses that a VIC90 parse reports.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common
{
    /// <summary>
    /// The compliance figures of a VIC90 code.
    /// </summary>
    public class ComplianceVIC90RawData
    {
        /// <summary>
        /// TotalDays, DaysUsed and DaysOver4Hours each come from one byte, so each is 0 to 255.
        /// </summary>
        public int TotalDays { get; set; }

        public int DaysUsed { get; set; }

        public int DaysOver4Hours { get; set; }

        public int AverageUsageMinutes { get; set; }
    }

    public enum VIC90ParsingStatus
    {
        UnknownError,
        ParsingReturnSuccess,
        ParsingReturnFailure,
        ParsingReturnUnknownError
    }
}
