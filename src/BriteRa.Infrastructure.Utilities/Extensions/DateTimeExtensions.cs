/*
 * Counts a DateTime as valid unless it equals MinValue or MaxValue.
 */
using System;

namespace BriteRa.Infrastructure.Utilities.Extensions
{
    public static class DateTimeExtensions
    {
        public static bool IsValid(this DateTime dateTime)
        {
            return dateTime != DateTime.MinValue && dateTime != DateTime.MaxValue;
        }
    }
}
