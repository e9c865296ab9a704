/*
 * Decodes one performance-check code written two ways, as 16 hex digits and as a dashed letter
 * form. Both must give version 1 with the same fields and the same raw bytes. Failures are told
 * apart by status, InvalidChecksum, InvalidParameter or UnknownError, and the asserts below pin
 * which input gives which. GetPerformanceCheckVersion names a version only when every code in the
 * list decodes and they all agree.
 */
using System.Collections.Generic;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace TherapyParsing.Tests
{
    public class PerformanceCheckTests
    {
        // Version 1, blower hours 0x012345, therapy hours 0x0456, error code 0, checksum 0xC4.
        private const string Plain = "01012345045600C4";
        private const string Obfuscated = "CDCD-FGHJ-CHJK-CCTH";
        /// <summary>
        /// Differs from Plain only in its last digit, so only the checksum is wrong.
        /// </summary>
        private const string BadChecksum = "01012345045600C5";

        /// <summary>
        /// Both decoders share these expectations, which proves the two forms carry the same code.
        /// </summary>
        private static void AssertFields(PerformanceCheckCodeParseResult result)
        {
            Assert.Equal(PerformanceCheckParsingStatus.Success, result.Status);
            Assert.Equal((PerformanceCheckVersion.V1, 0x012345, 0x0456, 0), (result.ParsedCode.Version, result.ParsedCode.BlowerHours, result.ParsedCode.TherapyHours, result.ParsedCode.ErrorCode));
        }

        [Fact]
        public void PlainCodeGivesItsFields()
        {
            AssertFields(DataEncodeDecode.DecodePerformanceCheckCode(Plain));
            Assert.Equal(PerformanceCheckParsingStatus.InvalidChecksum, DataEncodeDecode.DecodePerformanceCheckCode(BadChecksum).Status);
            // A string one digit short of 16 gives InvalidParameter. A full-length string with
            // non-hex digits gives UnknownError instead.
            Assert.Equal(PerformanceCheckParsingStatus.InvalidParameter, DataEncodeDecode.DecodePerformanceCheckCode("01012345045600C").Status);
            Assert.Equal(PerformanceCheckParsingStatus.UnknownError, DataEncodeDecode.DecodePerformanceCheckCode("01012345045600ZZ").Status);
        }

        [Fact]
        public void ObfuscatedCodeGivesTheSameFields()
        {
            AssertFields(DataEncodeDecode.DecodeObfuscatedPerformanceCheckCode(Obfuscated));
            // Explicitly asking for PerformanceCheckVersion.Unknown is an invalid parameter even
            // for a good code, and so is the altered last character in the next line.
            Assert.Equal(PerformanceCheckParsingStatus.InvalidParameter, DataEncodeDecode.DecodeObfuscatedPerformanceCheckCode(Obfuscated, PerformanceCheckVersion.Unknown).Status);
            Assert.Equal(PerformanceCheckParsingStatus.InvalidParameter, DataEncodeDecode.DecodeObfuscatedPerformanceCheckCode("CDCD-FGHJ-CHJK-CCTA").Status);
        }

        [Fact]
        public void RawCodesKeepTheirBytesOnAGoodChecksum()
        {
            // These are the eight bytes Plain spells, in order, and both forms must yield exactly
            // these.
            var bytes = new byte[] { 1, 1, 0x23, 0x45, 4, 0x56, 0, 0xC4 };
            foreach (PerformanceCheckCodeRawParseResult good in new[] { DataEncodeDecode.DecodePerformanceCheckCodeRaw(Plain), DataEncodeDecode.DecodeObfuscatedPerformanceCheckCodeRaw(Obfuscated) })
            {
                Assert.Equal(PerformanceCheckParsingStatus.Success, good.Status);
                Assert.Equal(bytes, good.ParsedCode.RawCode);
            }

            // On a bad checksum the raw decoders give no bytes at all, not the unchecked ones.
            PerformanceCheckCodeRawParseResult bad = DataEncodeDecode.DecodePerformanceCheckCodeRaw(BadChecksum);
            Assert.Equal(PerformanceCheckParsingStatus.InvalidChecksum, bad.Status);
            Assert.Null(bad.ParsedCode);
            bad = DataEncodeDecode.DecodeObfuscatedPerformanceCheckCodeRaw("CDCD-FGHJ-CHJK-CCTJ");
            Assert.Equal(PerformanceCheckParsingStatus.InvalidChecksum, bad.Status);
            Assert.Null(bad.ParsedCode);
            // This change to the last character gives UnknownError, not a checksum status.
            Assert.Equal(PerformanceCheckParsingStatus.UnknownError, DataEncodeDecode.DecodeObfuscatedPerformanceCheckCodeRaw("CDCD-FGHJ-CHJK-CCT1").Status);
        }

        [Fact]
        public void VersionIsKnownOnlyWhenEveryCodeIsGoodAndAgrees()
        {
            // Two identical good codes agree on V1. An empty list has nothing to agree on and
            // gives Unknown.
            Assert.Equal(PerformanceCheckVersion.V1, DataEncodeDecode.GetPerformanceCheckVersion(new List<string> { Obfuscated, Obfuscated }));
            Assert.Equal(PerformanceCheckVersion.Unknown, DataEncodeDecode.GetPerformanceCheckVersion(new List<string>()));
            // A single bad code makes the whole list Unknown, even with a good V1 code beside it.
            Assert.Equal(PerformanceCheckVersion.Unknown, DataEncodeDecode.GetPerformanceCheckVersion(new List<string> { Obfuscated, "CDCD-FGHJ-CHJK-CCTJ" }));
            // Version 2, with a good checksum.
            Assert.Equal(PerformanceCheckVersion.Unknown, DataEncodeDecode.GetPerformanceCheckVersion(new List<string> { "CFCD-FGHJ-CHJK-CCTJ" }));

            PerformanceCheckCodeRaw raw = DataEncodeDecode.DecodePerformanceCheckCodeRaw(Plain).ParsedCode;
            // These are Plain's bytes with the checksum byte raised by one, enough to turn the
            // raw-code overload's answer to Unknown.
            PerformanceCheckCodeRaw bad = new PerformanceCheckCodeRaw { RawCode = new List<byte> { 1, 1, 0x23, 0x45, 4, 0x56, 0, 0xC5 } };
            Assert.Equal(PerformanceCheckVersion.V1, DataEncodeDecode.GetPerformanceCheckVersion(new List<PerformanceCheckCodeRaw> { raw }));
            Assert.Equal(PerformanceCheckVersion.Unknown, DataEncodeDecode.GetPerformanceCheckVersion(new List<PerformanceCheckCodeRaw> { raw, bad }));
        }
    }
}
