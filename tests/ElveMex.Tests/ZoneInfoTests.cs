/*
 * Checks the zone library. Named zones and GetZone are expected to turn UTC into local wall time
 * and to follow daylight-saving jumps. GetZone must return one shared instance per name and throw
 * on an unknown name. The name list must be in ordinal order.
 */
using System;
using System.Linq;
using Teltarel.ZoneInfo;
using Xunit;

namespace ElveMex.Tests
{
    public class ZoneInfoTests
    {
        [Fact]
        public void NamedZonesTurnUtcIntoTheirLocalTime()
        {
            // In July Rome is UTC+2, New York UTC-4 and Cordoba UTC-3, so 12:00 UTC gives 14:00,
            // 08:00 and 09:00.
            var utc = new DateTime(2026, 7, 1, 12, 0, 0, DateTimeKind.Utc);
            Assert.Equal(new DateTime(2026, 7, 1, 14, 0, 0), Zones.Europe.Rome.ToLocalTime(utc, false));
            Assert.Equal(new DateTime(2026, 7, 1, 8, 0, 0), Zones.America.New_York.ToLocalTime(utc, false));
            Assert.Equal(new DateTime(2026, 7, 1, 9, 0, 0), Zones.America.Argentina.Cordoba.ToLocalTime(utc, false));
        }

        [Fact]
        public void GetZoneKeepsEachZoneAndRefusesAnUnknownOne()
        {
            // Assert.Same checks reference identity, so repeated lookups must return the same
            // object, not an equal copy.
            Assert.Same(TzTimeInfo.GetZone("America/Argentina/Cordoba"), TzTimeInfo.GetZone("America/Argentina/Cordoba"));
            Assert.Throws<TimeZoneNotFoundException>(() => TzTimeInfo.GetZone("Europe/Atlantis"));
        }

        [Fact]
        public void ToLocalTimeFollowsDaylightSaving()
        {
            // Rome moves from UTC+1 to UTC+2 at 01:00 UTC on 29 March 2026.
            var rome = TzTimeInfo.GetZone("Europe/Rome");
            // At 00:59 UTC the offset is still +1, giving 01:59; one minute later it is +2, so
            // local time jumps to 03:00 and no 02:xx time occurs.
            Assert.Equal(new DateTime(2026, 3, 29, 1, 59, 0), rome.ToLocalTime(new DateTime(2026, 3, 29, 0, 59, 0, DateTimeKind.Utc), false));
            Assert.Equal(new DateTime(2026, 3, 29, 3, 0, 0), rome.ToLocalTime(new DateTime(2026, 3, 29, 1, 0, 0, DateTimeKind.Utc), false));
            // An unspecified time is read as UTC unless told otherwise.
            Assert.Equal(new DateTime(2026, 1, 10, 13, 0, 0), rome.ToLocalTime(new DateTime(2026, 1, 10, 12, 0, 0), false));
        }

        [Fact]
        public void GetZoneNamesListsTheZonesInOrder()
        {
            var names = TzTimeInfo.GetZoneNames().ToList();
            Assert.Contains("Europe/Rome", names);
            Assert.Contains("America/Argentina/Cordoba", names);
            // Ordinal order compares character codes, so the list must equal its sorted copy
            // element by element.
            Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
        }
    }
}
