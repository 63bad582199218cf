using System;

namespace Teltarel.ZoneInfo
{
    /// <summary>
    /// One named time zone, with the daylight-saving rules of the tz database.
    /// </summary>
    public sealed class TzTimeZone
    {
        private readonly TimeZoneInfo zone;

        internal TzTimeZone(TimeZoneInfo zone)
        {
            this.zone = zone;
        }

        /// <summary>
        /// Turns a time into the time of this zone. A time whose Kind is Unspecified is read as
        /// the machine's local time when assumeLocal is true, else as UTC.
        /// </summary>
        public DateTime ToLocalTime(DateTime time, bool assumeLocal)
        {
            if (time.Kind == DateTimeKind.Unspecified)
                time = DateTime.SpecifyKind(time, assumeLocal ? DateTimeKind.Local : DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTime(time.ToUniversalTime(), zone);
        }
    }
}
