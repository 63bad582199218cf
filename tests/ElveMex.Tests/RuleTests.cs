/*
 * Unit tests for the app's data rules and helpers without going through the pages: the Prog week
 * program, how commands and programs are serialized for the heater, status bit masks, the angle
 * and circle helpers behind the dial, rounding and unit conversion, names in the app language,
 * checkProg, time zone lookup, the value converters and Interval. Tests that change
 * CultureInfo.CurrentCulture, AppResources.Culture or Settings put them back in finally blocks or
 * inside an AppSession, since these are process-wide.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ElveMex.Converter;
using ElveMex.Resx;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ElveMex.Tests
{
    public class RuleTests
    {
        // The settings the app serializes every command and program with.
        static string AsTheAppSends(object value)
        {
            // The converter is found by its full type name in the assembly that holds Prog and
            // created with its parameterless constructor, so the test uses the app's converter
            // class.
            var converter = (JsonConverter)Activator.CreateInstance(typeof(Prog).Assembly.GetType("ElveMex.FormatNumbersAsTextConverter"));
            // Null properties are left out, which is why fields a CmdSettings does not set are
            // missing from the expected JSON.
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings
            {
                Converters = new[] { converter },
                NullValueHandling = NullValueHandling.Ignore,
            });
        }

        [Fact]
        public void ProgFindsItsExtremesOverValidDaysAndReplacesASlotValue()
        {
            // Null, empty and odd-length days are skipped.
            var prog = new Prog(new[] { "4055", "6565", null, "", "123", "4520", "5540" }, 3);
            Assert.Equal(20, prog.GetMin());
            Assert.Equal(65, prog.GetMax());

            // With no valid day: 0 and 65.
            var empty = new Prog(new[] { null, "", "1", "123", null, "", "12345" }, 0);
            Assert.Equal(0, empty.GetMin());
            Assert.Equal(65, empty.GetMax());

            // Non-digit pairs are not skipped: a day with them throws FormatException.
            Assert.Throws<FormatException>(() => new Prog(new[] { "40ab", "", "", "", "", "", "" }, 0).GetMin());

            // The app sets the comfort temperature on the lowest slots, rounded to two digits.
            var week = new Prog(new[] { "4055", "5540", "4040", "5555", "6540", "4065", "0540" }, 0);
            // Every 40, the lowest value, becomes 22: 21.6 is rounded and written in two digits,
            // while 55 and 65 stay.
            week.SetTemp(21.6, 40);
            Assert.Equal(new[] { "2255", "5522", "2222", "5555", "6522", "2265", "0522" }, Enumerable.Range(0, 7).Select(week.GetDay));
            // 22 is now the lowest value; 5 is written with a leading zero as "05".
            week.SetTemp(5, 22);
            Assert.Equal("0555", week.DayPrg_0);

            // A new program is all 65s, so its minimum is 65 and SetTemp fills every hour.
            var fresh = new Prog();
            // GetMin of a new Prog is 65, so every hour counts as a comfort hour and becomes 45.
            fresh.SetTemp(45, fresh.GetMin());
            for (int i = 0; i < 7; i++)
            {
                Assert.Equal(string.Concat(Enumerable.Repeat("45", 24)), fresh.GetDay(i));
            }

            // Day indexes outside 0 to 6 throw a plain Exception for reading and writing alike.
            Assert.Throws<Exception>(() => fresh.GetDay(7));
            Assert.Throws<Exception>(() => fresh.SetDay(-1, "45"));
        }

        [Fact]
        public void CommandsAndProgramsReachTheHeaterWithNumbersAsTextInFieldOrder()
        {
            // Properties come out in declaration order, T_SetPoint before Cmd, whatever order the
            // initializer uses, and each int as a string.
            Assert.Equal("{\"T_SetPoint\":\"55\",\"Cmd\":\"9\"}", AsTheAppSends(new CmdSettings { Cmd = 9, T_SetPoint = 55 }));
            Assert.Equal("{\"Cmd\":\"65\",\"Time_Back_Cmd\":\"1440\"}", AsTheAppSends(new CmdSettings { Time_Back_Cmd = 1440, Cmd = 65 }));
            Assert.Equal("{\"Cmd\":\"17\"}", AsTheAppSends(new CmdSettings(17)));
            // All four constructor arguments are written, a 0 included, since only nulls are
            // dropped.
            Assert.Equal("{\"T_SetPoint\":\"50\",\"Cmd\":\"9\",\"Time_Back_Cmd\":\"0\",\"Options\":\"1\"}", AsTheAppSends(new CmdSettings(9, 50, 0, 1)));

            // Digits and sign are the invariant culture's, whatever the phone's.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
                // The Swedish culture's minus sign is not the ASCII hyphen; the expected text
                // keeps the hyphen, so the number is formatted with the invariant culture.
                Assert.Equal("{\"T_SetPoint\":\"-5\"}", AsTheAppSends(new CmdSettings { T_SetPoint = -5 }));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // A program: Time_prg as text (left out when null), then the days in order.
            var days = new[] { "40", "41", "42", "43", "44", "45", "46" };
            var week = string.Concat(Enumerable.Range(0, 7).Select(i => $",\"DayPrg_{i}\":\"4{i}\""));
            // Time_prg precedes the seven days, each written after it in index order.
            Assert.Equal("{\"Time_prg\":\"3\"" + week + "}", AsTheAppSends(new Prog(days, 3)));
            // A new Prog has no Time_prg, so DayPrg_0 comes first, and its day starts with 65s.
            Assert.StartsWith("{\"DayPrg_0\":\"6565", AsTheAppSends(new Prog()));

            // Plain int fields (the status kept for demo mode) stay numbers.
            var status = AsTheAppSends(new Status { Cmd = 17, USERIF_TempDisplay = 2 });
            Assert.Contains("\"Cmd\":17,", status);
            Assert.Contains("\"USERIF_TempDisplay\":2,", status);
        }

        [Fact]
        public void StatusMasksAreTheBitsTheCodeTests()
        {
            // GestioneTermostato tests Cmd & 1 for power, & 4 boost, & 16 program, & 64 holiday.
            Assert.Equal(1, (int)Status.CmdMask.WHCmdOnMask);
            Assert.Equal(4, (int)Status.CmdMask.WHCmdBoostMask);
            Assert.Equal(16, (int)Status.CmdMask.WHCmdProgBypass);
            Assert.Equal(64, (int)Status.CmdMask.WHCmdHolidayMask);
            // Diagnostica shows Wi-Fi active as WaterHeaterSts & 0x20.
            Assert.Equal(0x20, (int)Status.StsMask.WHStsWifiConfiguredMask);
            Assert.Equal(0x40, (int)Status.StsMask.WHStsFatalErrorMask);
        }

        [Theory]
        [InlineData(-1, 0, 0)]
        [InlineData(0, -1, 90)]
        [InlineData(1, 0, 180)]
        [InlineData(0, 1, 270)]
        public void PointOnCircleToAngleStartsLeftOfTheCentreAndStaysIn0To360(double x, double y, double angle)
        {
            // Counted clockwise on screen from the left: with y growing downward, a point above
            // the centre is 90°, to the right 180°, below 270°.
            Assert.Equal(angle, Utils.PointOnCircleToAngle(0, 0, x, y), 9);
            // Same directions from centre (100, 50) at distance 7: only the direction matters, not
            // the distance.
            Assert.Equal(angle, Utils.PointOnCircleToAngle(100, 50, 100 + x * 7, 50 + y * 7), 9);
        }

        [Fact]
        public void PointOnCircleProjectsAlongTheRayFromTheCentre()
        {
            // Scales the ray from the centre to the point to the radius: (3, 4) has length 5, so
            // radius 10 gives (6, 8); from (10, 10), (10, 30) lies 20 straight down and radius 5
            // gives (10, 15).
            Assert.Equal((6d, 8d), Utils.PointOnCircle(0, 0, 10, 3, 4));
            Assert.Equal((10d, 15d), Utils.PointOnCircle(10, 10, 5, 10, 30));
            // A point on the centre has no direction and yields NaN for both coordinates instead
            // of throwing.
            var (x, y) = Utils.PointOnCircle(10, 10, 5, 10, 10);
            Assert.True(double.IsNaN(x) && double.IsNaN(y));
        }

        [Theory]
        [InlineData(0, 360, 123, true)]
        [InlineData(30, 30, 30, true)]
        [InlineData(30, 30, 31, false)]
        [InlineData(350, 10, 355, true)]
        [InlineData(350, 10, 5, true)]
        [InlineData(350, 10, 180, false)]
        [InlineData(-30, 30, 0, true)]
        [InlineData(10, 90, 90, true)]
        [InlineData(10, 90, 91, false)]
        [InlineData(370, 450, -315, true)]
        public void IsInRangeRunsUpwardFromFromToToThroughZero(double from, double to, double angle, bool inRange)
        {
            // The arc runs upward from from to to and may pass 0: 350 to 10 holds 355 and 5 but
            // not 180; ends count (10 to 90 holds 90, not 91); 0 to 360 holds everything; 370 to
            // 450 and −315 still match once wrapped, as 10 to 90 and 45.
            Assert.Equal(inRange, Utils.IsInRange(from, to, angle));
        }

        [Fact]
        public void AngleDifferencesAndModuloKeepTheirSign()
        {
            // The signed shortest turn from the first angle to the second: 350 to 10 is +20 and 10
            // to 350 is −20, 180 stays positive, and 720 wraps onto 0.
            Assert.Equal(20, Utils.AbsoluteDiff(350, 10));
            Assert.Equal(-20, Utils.AbsoluteDiff(10, 350));
            Assert.Equal(180, Utils.AbsoluteDiff(0, 180));
            Assert.Equal(0, Utils.AbsoluteDiff(720, 0));

            // The result takes the divisor's sign, unlike C#'s %: −30 mod 360 gives 330, 30 mod
            // −360 gives −330.
            Assert.Equal(330, Utils.Modulo(-30, 360));
            Assert.Equal(10, Utils.Modulo(370, 360));
            Assert.Equal(-330, Utils.Modulo(30, -360));
        }

        [Fact]
        public void RoundingTakesHalvesUpAndDropsTheKind()
        {
            // 11:29:29.499 sits just under every halfway point, so each rounding goes down, and
            // one more unit of the next smaller size crosses the half and rounds up.
            var d = new DateTime(2026, 12, 31, 11, 29, 29, 499, DateTimeKind.Utc);
            Assert.Equal(new DateTime(2026, 12, 31), d.RoundToDay());
            Assert.Equal(DateTimeKind.Unspecified, d.RoundToDay().Kind);
            // 12:29 is past noon, so rounding to the day moves to the next midnight, across the
            // year's end here.
            Assert.Equal(new DateTime(2027, 1, 1), d.AddHours(1).RoundToDay());
            Assert.Equal(new DateTime(2026, 12, 31, 11, 0, 0), d.RoundToHour());
            Assert.Equal(new DateTime(2026, 12, 31, 12, 0, 0), d.AddMinutes(1).RoundToHour());
            // 23:30:29 is past the half hour, so it rounds up to midnight of the next day.
            Assert.Equal(new DateTime(2027, 1, 1, 0, 0, 0), d.AddHours(12).AddMinutes(1).RoundToHour());
            Assert.Equal(new DateTime(2026, 12, 31, 11, 29, 0), d.RoundToMinute());
            Assert.Equal(new DateTime(2026, 12, 31, 11, 30, 0), d.AddSeconds(1).RoundToMinute());
            Assert.Equal(new DateTime(2026, 12, 31, 11, 29, 29), d.RoundToSecond());
            Assert.Equal(new DateTime(2026, 12, 31, 11, 29, 30), d.AddMilliseconds(1).RoundToSecond());
        }

        [Fact]
        public void TemperaturesConvertToWholeDegrees()
        {
            // Results are whole degrees: 22.5 °C is 72.5 °F and gives 72, 23.5 °C is 74.3 and
            // gives 74, 37 °C is 98.6 and gives 99; 73 °F is about 22.8 °C and gives 23.
            Assert.Equal(72, 22.5.FromCelsiusToFahrenheit());
            Assert.Equal(74, 23.5.FromCelsiusToFahrenheit());
            Assert.Equal(212, 100.FromCelsiusToFahrenheit());
            Assert.Equal(99, 37.FromCelsiusToFahrenheit());
            Assert.Equal(100, Utils.FromFahrenheitToCelsius(212));
            Assert.Equal(22, Utils.FromFahrenheitToCelsius(72));
            Assert.Equal(23, Utils.FromFahrenheitToCelsius(73));
        }

        [Fact]
        public void SettingsDecideCelsiusValuesAndTimestampForms()
        {
            var culture = CultureInfo.CurrentCulture;
            using (new AppSession())
            {
                try
                {
                    Settings.MeasureUnit = "C";
                    // With C the value passes through unchanged, decimals included.
                    Assert.Equal(45.4, 45.4.ForceCelsiusValue());
                    Settings.MeasureUnit = "F";
                    // With F, 113.4 °F is about 45.2 °C and comes back as 45.
                    Assert.Equal(45, 113.4.ForceCelsiusValue());

                    // The invariant culture fixes the AM/PM designator the expected text is built
                    // with.
                    CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                    var converter = new TimestampConverter();
                    var utc = new DateTimeOffset(2026, 3, 12, 14, 30, 0, TimeSpan.Zero);
                    // The converter shows local time, so the expectation converts the same UTC
                    // instant with the machine's own zone.
                    var local = TimeZoneInfo.ConvertTimeFromUtc(utc.UtcDateTime, TimeZoneInfo.Local);
                    // HoursFormat 0 is the 12-hour form with AM/PM, 1 the 24-hour form.
                    Settings.HoursFormat = 0;
                    Assert.Equal(local.ToString("dd/MM/yyyy hh:mm tt"), converter.Convert(utc.ToUnixTimeSeconds(), null, null, null));
                    Settings.HoursFormat = 1;
                    Assert.Equal(local.ToString("dd/MM/yyyy HH:mm"), converter.Convert(utc.ToUnixTimeSeconds(), null, null, null));
                    Assert.Equal(string.Empty, converter.Convert(null, null, null, null));
                    // Null gives an empty string, but a boxed int, unlike the long values above,
                    // throws InvalidCastException.
                    Assert.Throws<InvalidCastException>(() => converter.Convert(5, null, null, null));
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void NamesFollowTheAppLanguage()
        {
            var language = AppResources.Culture;
            try
            {
                AppResources.Culture = new CultureInfo("it");
                // Month and day names come from AppResources in its set culture, not from the
                // phone's culture.
                Assert.Equal("Maggio", Utils.GetMonthName(5));
                Assert.Equal("Dic", Utils.GetMonthShortName(12));
                Assert.Equal("GIO", Utils.GetDayOfTheWeek("2026-03-12"));
                AppResources.Culture = new CultureInfo("en");
                Assert.Equal("SUN", Utils.GetDayOfTheWeek("2026-03-15"));
                Assert.Equal("Sep", Utils.GetMonthShortName(9));
                // Months run from 1 to 12, and only the yyyy-MM-dd form is parsed for weekdays; a
                // day/month/year form throws.
                Assert.Throws<IndexOutOfRangeException>(() => Utils.GetMonthName(13));
                Assert.Throws<FormatException>(() => Utils.GetDayOfTheWeek("12/03/2026"));

                Assert.Equal("٢٠٢٦", Utils.GetArabicNumber(2026));
                // Digits come back in Arabic-Indic form; negative numbers throw FormatException.
                Assert.Throws<FormatException>(() => Utils.GetArabicNumber(-1));
            }
            finally
            {
                AppResources.Culture = language;
            }
        }

        [Fact]
        public void CheckProgWantsAllSevenDays()
        {
            var days = "\"DayPrg_0\":\"40\",\"DayPrg_1\":\"40\",\"DayPrg_2\":\"40\",\"DayPrg_3\":\"40\",\"DayPrg_4\":\"40\",\"DayPrg_5\":\"40\",\"DayPrg_6\":";
            // True only when all seven DayPrg entries hold text: an empty or null last day fails,
            // the JSON literal null fails, and truncated JSON throws instead of returning false.
            Assert.True(Utils.checkProg("{" + days + "\"40\"}"));
            Assert.False(Utils.checkProg("{" + days + "\"\"}"));
            Assert.False(Utils.checkProg("{" + days + "null}"));
            Assert.False(Utils.checkProg("null"));
            Assert.ThrowsAny<JsonException>(() => Utils.checkProg("{\"DayPrg_0\":"));
        }

        [Theory]
        [InlineData("", "Europe/Rome")]
        [InlineData("ITALY", "Europe/Rome")]
        [InlineData("Argentina/Cordoba", "America/Argentina/Cordoba")]
        [InlineData("Indiana/Knox", "America/Indiana/Knox")]
        [InlineData("Asia/Tokyo", "Asia/Tokyo")]
        public void GetLocalNowReadsTheHeatersCountryAsAZone(string country, string zone)
        {
            // Empty and ITALY fall back to Europe/Rome, the two region/city values shown get
            // America/ in front, and Asia/Tokyo is used as given; the ±5 s window covers the time
            // between the two reads.
            var expected = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, zone);
            Assert.InRange(Utils.GetLocalNow(country), expected.AddSeconds(-5), expected.AddSeconds(5));
        }

        [Fact]
        public void LayoutConvertersFollowRightToLeft()
        {
            // Device.RuntimePlatform is "Android": only iOS right-aligns.
            Host.Init();
            var align = new AlignConverter();
            // On Android both true and null give Start.
            Assert.Equal(TextAlignment.Start, align.Convert(true, null, null, null));
            Assert.Equal(TextAlignment.Start, align.Convert(null, null, null, null));

            var direction = new DirectionConverter();
            // Only true reverses the row; false and null give Row.
            Assert.Equal(FlexDirection.RowReverse, direction.Convert(true, null, null, null));
            Assert.Equal(FlexDirection.Row, direction.Convert(false, null, null, null));
            Assert.Equal(FlexDirection.Row, direction.Convert(null, null, null, null));

            var options = new OptionsConverter();
            // True gives End and null gives Start.
            Assert.Equal(LayoutOptions.End, options.Convert(true, null, null, null));
            Assert.Equal(LayoutOptions.Start, options.Convert(null, null, null, null));
        }

        [Fact]
        public void LangConverterNamesOnlyExactManagedCodes()
        {
            var lang = new LangConverter();
            // Only the five exact lowercase codes are named; uppercase EN and the region form
            // en-US give an empty string, as null does.
            var names = new Dictionary<string, string> { ["en"] = "ENGLISH", ["it"] = "ITALIANO", ["es"] = "ESPAÑOL", ["ar"] = "الْعَرَبيّة", ["el"] = "ΕΛΛΗΝΙΚΑ", ["EN"] = "", ["en-US"] = "" };
            foreach (var pair in names)
            {
                Assert.Equal(pair.Value, lang.Convert(pair.Key, null, null, null));
            }
            Assert.Equal(string.Empty, lang.Convert(null, null, null, null));
            // ConvertBack does not map a name back to its code.
            Assert.Equal(string.Empty, lang.ConvertBack("ENGLISH", null, null, null));
        }

        [Fact]
        public void ArrayIndexMultiConverterPicksTheDayAtTheIndex()
        {
            var converter = new ArrayIndexMultiConverter();
            var week = new ObservableCollection<string> { "Mon", "Tue", "Wed" };
            // Works on an ObservableCollection<string> or a string[]; a List<string>, an index
            // past the end, a long or null index, or a missing index each give null.
            Assert.Equal("Wed", converter.Convert(new object[] { week, 2 }, null, null, null));
            Assert.Equal("Tue", converter.Convert(new object[] { new[] { "Mon", "Tue" }, 1 }, null, null, null));
            Assert.Null(converter.Convert(new object[] { week, 3 }, null, null, null));
            Assert.Null(converter.Convert(new object[] { week, 1L }, null, null, null));
            Assert.Null(converter.Convert(new object[] { new List<string> { "Mon" }, 0 }, null, null, null));
            Assert.Null(converter.Convert(new object[] { week, null }, null, null, null));
            Assert.Null(converter.Convert(new object[] { week }, null, null, null));
        }

        [Fact]
        public void IntervalIsOpenAtBothEndsAndEqualByItsEnds()
        {
            var morning = new Interval<int>(0, 12);
            // Both ends are excluded: 0 and 12 are outside, 1 is inside, and a reversed or empty
            // interval holds nothing.
            Assert.False(morning.InRange(0));
            Assert.True(morning.InRange(1));
            Assert.False(morning.InRange(12));
            Assert.False(new Interval<int>(12, 0).InRange(6));
            Assert.False(new Interval<int>(6, 6).InRange(6));

            // Equal ends give equal objects and hash codes; the same ends in Interval<long> are
            // not equal.
            Assert.True(morning.Equals(new Interval<int>(0, 12)));
            Assert.Equal(morning.GetHashCode(), new Interval<int>(0, 12).GetHashCode());
            Assert.False(morning.Equals(new Interval<int>(12, 24)));
            Assert.False(morning.Equals(null));
            Assert.False(morning.Equals(new Interval<long>(0, 12)));
        }
    }
}
