/*
 * Formats a byte count as text in a size unit, either derived from its magnitude or given by the
 * caller.
 */
using BriteRa.Infrastructure.Utilities.Types;

using System;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class PrimitiveTypeExtensions
    {
        public static string ToSize(this long value, bool includeBytes = false)
        {
            // The unit index is floor(log2(value)) / 10. For example, 1536 gives floor(10.58) =
            // 10, so the index is 1; values under 1024 stay at index 0.
            var unit = value >= 1024 ? (int)(Math.Floor(Math.Log2(value)) / 10) : 0;
            return ToSize(value, (SizeUnits)unit, includeBytes);
        }

        public static string ToSize(this long value, SizeUnits unit, bool includeBytes = false)
        {
            // Rounds up to two decimals: 1536 at index 1 is 1536/1024 = 1.5, giving "1.5" followed
            // by the unit name.
            string size = $"{(Math.Ceiling((value / Math.Pow(1024, (int)unit)) * 100) / 100)} {unit}";

            if (unit == SizeUnits.Bytes || !includeBytes)
                return size;

            return size + " (" + string.Format("{0:n0}", value) + " bytes)";
        }
    }
}
