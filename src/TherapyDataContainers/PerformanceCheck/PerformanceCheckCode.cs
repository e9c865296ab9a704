/*
 * Holds performance check codes at two stages. The raw stage keeps the eight bytes with the letter
 * form they came from; the decoded stage keeps the version, hours and error code. Each stage is
 * paired with the status its parse reports.
 */
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    public enum PerformanceCheckVersion
    {
        /// <summary>
        /// Unknown is also what version detection returns when codes disagree, fail their checksums
        /// or name no known version.
        /// </summary>
        Unknown = 0,
        V1 = 1
    }

    public enum PerformanceCheckParsingStatus
    {
        Unknown,
        Success,
        InvalidParameter,
        InvalidChecksum,
        UnknownError
    }

    public class PerformanceCheckCode
    {
        public PerformanceCheckVersion Version { get; set; }

        /// <summary>
        /// Read from three big-endian bytes, so at most 16777215; TherapyHours uses two bytes, at
        /// most 65535.
        /// </summary>
        public int BlowerHours { get; set; }

        public int TherapyHours { get; set; }

        /// <summary>
        /// 0 when the check passed.
        /// </summary>
        public int ErrorCode { get; set; }
    }

    public class PerformanceCheckCodeRaw
    {
        public List<byte> RawCode { get; set; }

        public string ObfuscatedCode { get; set; }
    }

    public class PerformanceCheckCodeParseResult
    {
        /// <summary>
        /// Left null unless Status is Success.
        /// </summary>
        public PerformanceCheckCode ParsedCode { get; set; }

        public PerformanceCheckParsingStatus Status { get; set; }
    }

    public class PerformanceCheckCodeRawParseResult
    {
        public PerformanceCheckCodeRaw ParsedCode { get; set; }

        public PerformanceCheckParsingStatus Status { get; set; }
    }
}
