using System;
using System.ComponentModel;
using Encore.Utilities;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;

namespace Zentevik.Obtedex.TherapyParsing.Validation
{
    /// <summary>
    /// The keys of the smart card, therapy device data and VIC90 validators.
    /// </summary>
    public enum ValidationErrorType
    {
        [Description("A session is of zero length or longer than 24 hours")]
        InvalidSessionDuration,
        [Description("The therapy device data is missing")]
        MissingTherapyDeviceData,
        [Description("A waveform lies outside every session")]
        WaveformOutsideSessions,
        [Description("TotalDays is over 90")]
        TotalDaysOver90,
        [Description("DaysUsed is over TotalDays")]
        DaysUsedOverTotalDays,
        [Description("DaysOver4Hours is over DaysUsed")]
        DaysOver4HoursOverDaysUsed,
        [Description("AverageUsageMinutes is over 1440")]
        AverageUsageOver1440Minutes
    }

    internal static class ValidationResultsExtensions
    {
        /// <summary>
        /// Adds a result as the parser builds them: message from the key's description, key the
        /// key's name, tag the severity.
        /// </summary>
        internal static void AddResult(this ValidationResults results, Enum key, ParserValidationResultSeverity severity, object target, object validator)
        {
            results.AddResult(new ValidationResult(Utility.ConvertEnumToString(key), target, key.ToString(), severity.ToString(), validator));
        }
    }
}
