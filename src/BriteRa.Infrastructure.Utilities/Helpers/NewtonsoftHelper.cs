/*
 * Provides a Json.NET converter that writes DateTime and DateTimeOffset values as /Date(n)/
 * strings, where n is milliseconds since the Unix epoch, and reads them back. Reading also accepts
 * any text DateTime or DateTimeOffset can parse. Both directions go through DateTimeToUnix and the
 * shared UTC epoch.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BriteRa.Infrastructure.Utilities.Helpers
{
    public static class NewtonsoftHelper
    {
        public class UnixTimestampConverter : DateTimeConverterBase
        {
            private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            /// <summary>
            /// Requires the whole string to be in the form /Date(n)/ with leading signs allowed.
            /// For example, /Date(-86400000)/ captures -86400000, one day before the epoch.
            /// </summary>
            private static readonly Regex s_regex = new Regex(@"^/Date\(([+-]*\d+)\)/$", RegexOptions.CultureInvariant);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Any other value type leaves ticks at 0 and writes /Date(0)/.
                long ticks = 0;
                if (value.GetType() == typeof(DateTimeOffset))
                    ticks = DateTimeToUnix(((DateTimeOffset)value).UtcDateTime);
                // Subtraction ignores Kind, so a local or unspecified DateTime is counted as if it
                // were UTC; 1970-01-01 00:00:01 writes /Date(1000)/.
                if (value.GetType() == typeof(DateTime))
                    ticks = DateTimeToUnix((DateTime)value);

                var jsonValue = FormattableString.Invariant($"/Date({ticks})/");
                writer.WriteValue(jsonValue);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                string value = reader?.Value?.ToString();

                // Blank input returns the existing value unchanged, cast to the target type; none
                // gives the type's default.
                if (string.IsNullOrWhiteSpace(value))
                {
                    if (objectType == typeof(DateTimeOffset))
                        return (DateTimeOffset)(existingValue ?? default(DateTimeOffset));
                    if (objectType == typeof(DateTime))
                        return (DateTime)(existingValue ?? default(DateTime));

                    return existingValue;
                }

                var m = s_regex.Match(value);
                long ticks;

                // Text outside that form is tried as a DateTime, then as a DateTimeOffset, both
                // with the current culture; if neither matches, a JsonException is thrown.
                if (m.Success && long.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ticks2))
                    ticks = ticks2;
                else if (DateTime.TryParse(value, out var dt))
                    ticks = DateTimeToUnix(dt);
                else if (DateTimeOffset.TryParse(value, out var dto))
                    ticks = DateTimeToUnix(dto.UtcDateTime);
                else
                    throw new JsonException();

                // The result is a UTC DateTime, or a DateTimeOffset at UTC for such a target.
                if ((Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(DateTimeOffset))
                    return new DateTimeOffset(_epoch.AddMilliseconds(ticks));
                return _epoch.AddMilliseconds(ticks);
            }

            private static long DateTimeToUnix(DateTime value)
            {
                // Convert.ToInt64 rounds fractional milliseconds to the nearest whole number, ties
                // to even, so 2.5 ms becomes 2.
                return Convert.ToInt64((value - _epoch).TotalMilliseconds);
            }
        } //UnixTimestampConverter
    } //NewtonsoftHelper
} //BriteRa.Infrastructure.Utilities.Helpers
