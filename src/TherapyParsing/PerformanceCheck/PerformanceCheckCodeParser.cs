using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Zentevik.Obtedex.TherapyParsing.PerformanceCheck
{
    /// <summary>
    /// Reads performance check codes: eight bytes, version, blower hours (3, big-endian), therapy
    /// hours (2, big-endian), error code and checksum. The obfuscated form writes each nibble, high
    /// first, as a letter of NibbleLetters, in four groups of four: XXXX-XXXX-XXXX-XXXX.
    /// </summary>
    public static class PerformanceCheckCodeParser
    {
        private const string NibbleLetters = "CDFGHJKLMNPRTVWX";

        public static PerformanceCheckCodeParseResult ParsePerformanceCheckCodeBlock(List<byte> code, PerformanceCheckVersion version)
        {
            var result = new PerformanceCheckCodeParseResult();
            if (code == null || code.Count != 8 || version != PerformanceCheckVersion.V1 || code[0] != (byte)version)
            {
                result.Status = PerformanceCheckParsingStatus.InvalidParameter;
            }
            else if (!PerformanceCheckHelpers.IsValidChecksum(code))
            {
                result.Status = PerformanceCheckParsingStatus.InvalidChecksum;
            }
            else
            {
                result.ParsedCode = new PerformanceCheckCode();
                result.ParsedCode.Version = version;
                result.ParsedCode.BlowerHours = code[1] << 16 | code[2] << 8 | code[3];
                result.ParsedCode.TherapyHours = code[4] << 8 | code[5];
                result.ParsedCode.ErrorCode = code[6];
                result.Status = PerformanceCheckParsingStatus.Success;
            }
            return result;
        }

        /// <summary>
        /// The code's eight bytes, or null when it is not in the obfuscated form.
        /// </summary>
        public static List<byte> DeobfuscatePerformanceCheckCode(string obfuscatedCode)
        {
            string[] groups = obfuscatedCode == null ? new string[0] : obfuscatedCode.Split('-');
            if (groups.Length != 4 || groups.Any(group => group.Length != 4))
            {
                return null;
            }

            string letters = string.Concat(groups);
            var code = new List<byte>();
            for (int i = 0; i < letters.Length; i += 2)
            {
                int high = NibbleLetters.IndexOf(letters[i]);
                int low = NibbleLetters.IndexOf(letters[i + 1]);
                if (high < 0 || low < 0)
                {
                    return null;
                }
                code.Add((byte)(high << 4 | low));
            }
            return code;
        }

        public static PerformanceCheckCodeRaw ParsePerformanceCheckCodeRaw(List<byte> rawCode, string obfuscatedCode)
        {
            var raw = new PerformanceCheckCodeRaw();
            raw.RawCode = rawCode;
            raw.ObfuscatedCode = obfuscatedCode;
            return raw;
        }

        /// <summary>
        /// The raw code, or null when it is not in the obfuscated form.
        /// </summary>
        public static PerformanceCheckCodeRaw ParseObfuscatedPerformanceCheckCodeToRaw(string obfuscatedCode)
        {
            List<byte> rawCode = DeobfuscatePerformanceCheckCode(obfuscatedCode);
            return rawCode == null ? null : ParsePerformanceCheckCodeRaw(rawCode, obfuscatedCode);
        }

        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<string> obfuscatedCodes)
        {
            return GetPerformanceCheckVersion(obfuscatedCodes.Select(ParseObfuscatedPerformanceCheckCodeToRaw).ToList());
        }

        /// <summary>
        /// The version that every code names, when all have good checksums and name the same known
        /// version; else Unknown.
        /// </summary>
        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<PerformanceCheckCodeRaw> rawCodes)
        {
            if (rawCodes.Count == 0 || rawCodes.Any(raw => raw == null || !PerformanceCheckHelpers.IsValidChecksum(raw.RawCode)))
            {
                return PerformanceCheckVersion.Unknown;
            }

            byte version = rawCodes[0].RawCode[0];
            if (version == (byte)PerformanceCheckVersion.V1 && rawCodes.All(raw => raw.RawCode[0] == version))
            {
                return PerformanceCheckVersion.V1;
            }
            return PerformanceCheckVersion.Unknown;
        }
    }
}
