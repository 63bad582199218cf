using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Teltarel.ZoneInfo
{
    /// <summary>
    /// Entry point to the named time zones of the machine's tz database.
    /// </summary>
    public static class TzTimeInfo
    {
        private static readonly ConcurrentDictionary<string, TzTimeZone> zones = new ConcurrentDictionary<string, TzTimeZone>();

        /// <summary>
        /// Returns the zone with the given "Region/City" identifier. A zone is made once and kept,
        /// so every later read of the same identifier gives the same instance. An identifier the
        /// tz database does not know throws TimeZoneNotFoundException and is not kept.
        /// </summary>
        public static TzTimeZone GetZone(string name)
        {
            return zones.GetOrAdd(name, n => new TzTimeZone(TimeZoneInfo.FindSystemTimeZoneById(n)));
        }

        /// <summary>
        /// The identifiers of every zone the tz database holds, in alphabetical order.
        /// </summary>
        public static IEnumerable<string> GetZoneNames()
        {
            return TimeZoneInfo.GetSystemTimeZones().Select(z => z.Id).OrderBy(n => n, StringComparer.Ordinal).ToList();
        }
    }
}
