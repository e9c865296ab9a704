/*
 * Four stateless validators each check one kind of parsed therapy data and return a new
 * ValidationResults, which is empty and valid when nothing is wrong. Every result goes through the
 * AddResult extension, so its Key is the enum member's name and its Tag is the severity name,
 * Warning or Error. The tests read these two strings, and the tests show HasFatalParsingErrors
 * treating only Error as fatal.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Common.Interfaces;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.Validation
{
    /// <summary>
    /// A Warning for each invalid packet.
    /// </summary>
    public class UDFDownloadValidator : IUDFDownloadValidator
    {
        public ValidationResults Validate(UDFDownload download)
        {
            var results = new ValidationResults();
            // Each packet gets one result, with the packet's bytes as target. Its key comes from
            // UDFParserErrorType, so the message comes from that enum's descriptions.
            foreach (byte[] packet in download.InvalidPackets)
            {
                results.AddResult(UDFParserErrorType.InvalidPacket, ParserValidationResultSeverity.Warning, packet, this);
            }
            return results;
        }
    }

    /// <summary>
    /// A Warning for each session of zero length or longer than 24 hours.
    /// </summary>
    public class SmartCardValidator : ISmartCardValidator
    {
        public ValidationResults Validate(SmartCardBase smartCard)
        {
            var results = new ValidationResults();
            foreach (TherapySession session in smartCard.Sessions)
            {
                // Both limits are strict: 1 second and exactly 86400 seconds pass, while 0 and
                // 86401 are flagged. For example, durations 0, 86401 and 60 give two Warnings.
                if (session.Duration == TimeSpan.Zero || session.Duration > TimeSpan.FromHours(24))
                {
                    results.AddResult(ValidationErrorType.InvalidSessionDuration, ParserValidationResultSeverity.Warning, session, this);
                }
            }
            return results;
        }
    }

    /// <summary>
    /// An Error for a missing PTD, a Warning for each waveform that no session took.
    /// </summary>
    public class TherapyDeviceDataValidator : ITherapyDeviceDataValidator
    {
        public ValidationResults Validate(PatientTherapyDeviceData ptd)
        {
            var results = new ValidationResults();
            // A null PTD gives a single Error with a null target, and the early return keeps
            // Waveforms from being read on null.
            if (ptd == null)
            {
                results.AddResult(ValidationErrorType.MissingTherapyDeviceData, ParserValidationResultSeverity.Error, null, this);
                return results;
            }
            // No time comparison happens here. Each waveform left in Waveforms yields one Warning,
            // so an empty list is valid.
            foreach (Waveform waveform in ptd.Waveforms)
            {
                results.AddResult(ValidationErrorType.WaveformOutsideSessions, ParserValidationResultSeverity.Warning, waveform, this);
            }
            return results;
        }
    }

    /// <summary>
    /// An Error for each rule that the VIC90 figures break.
    /// </summary>
    public class ComplianceVIC90RawDataValidator : IComplianceVIC90RawDataValidator
    {
        public ValidationResults Validate(ComplianceVIC90RawData complianceVIC)
        {
            var results = new ValidationResults();
            // The four rules are checked independently and in this order, which fixes the order of
            // Keys. Limits are inclusive: 90, 90, 90 and 1440 pass, and 91, 92, 93 and 1441 break
            // all four.
            AddWhen(results, complianceVIC.TotalDays > 90, ValidationErrorType.TotalDaysOver90, complianceVIC);
            AddWhen(results, complianceVIC.DaysUsed > complianceVIC.TotalDays, ValidationErrorType.DaysUsedOverTotalDays, complianceVIC);
            AddWhen(results, complianceVIC.DaysOver4Hours > complianceVIC.DaysUsed, ValidationErrorType.DaysOver4HoursOverDaysUsed, complianceVIC);
            AddWhen(results, complianceVIC.AverageUsageMinutes > 1440, ValidationErrorType.AverageUsageOver1440Minutes, complianceVIC);
            return results;
        }

        /// <summary>
        /// Adds one Error, with the whole VIC90 record as target, only when broken is true.
        /// </summary>
        private void AddWhen(ValidationResults results, bool broken, ValidationErrorType key, ComplianceVIC90RawData complianceVIC)
        {
            if (broken)
            {
                results.AddResult(key, ParserValidationResultSeverity.Error, complianceVIC, this);
            }
        }
    }
}
