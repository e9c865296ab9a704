using System.Collections.Generic;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyParsing.PerformanceCheck
{
    public static class PerformanceCheckHelpers
    {
        /// <summary>
        /// True for eight bytes whose last is the sum of the seven before it.
        /// </summary>
        public static bool IsValidChecksum(List<byte> code)
        {
            return code != null && code.Count == 8 && Checksum.Sum(code, 7) == code[7];
        }
    }
}
