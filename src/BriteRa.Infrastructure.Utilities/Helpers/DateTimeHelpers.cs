/*
 * Time-zone helpers: find a system zone by its standard UTC offset, and convert times into the
 * Puerto Rico zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class DateTimeHelpers
    {
        #region Private Properties
        /// <summary>
        /// The system zone list is re-read on every access, because this is an expression-bodied
        /// property.
        /// </summary>
        private static List<TimeZoneInfo> _timeZones => TimeZoneInfo.GetSystemTimeZones().ToList();
        #endregion

        #region Public Static Methods
        public static TimeZoneInfo GetTimeZoneInfo(double utcOffsetHours)
        {
            // Compares the base offset, which ignores daylight saving, and returns the first match
            // in the system list, or null.
            return _timeZones.FirstOrDefault(x => x.BaseUtcOffset == TimeSpan.FromHours(utcOffsetHours));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// UtcNow has Kind Utc, so it converts from UTC; ConvertTime treats an Unspecified input as
        /// local time.
        /// </summary>
        public static DateTime UtcNowToPR => ConvertToPRTimezone(DateTime.UtcNow);
        #endregion

        #region Public Methods
        public static DateTime ConvertToPRTimezone(DateTime dateTime)
        {
            // Puerto Rico keeps UTC-4 all year; other zones at that offset move their clocks in summer.
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("America/Puerto_Rico"));
        }
        #endregion
    }
}
